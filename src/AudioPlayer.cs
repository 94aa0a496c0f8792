/*
 * Plays one song at a time in Unity as eight AudioSources kept in step: a full mix, a rhythm
 * track, four stems, vocals and a click. Song audio and a chord image are fetched over HTTP into
 * MyMedia objects through a download queue that handles one song at a time. The checked mix or
 * rhythm songs are copied into playList, and loading an entry assigns every clip, resets the loop
 * range to the whole song and seeks to the song's beats8 point. Playing starts a coroutine that
 * reads the master source each frame to update the clock, lyrics and sliders, and to wrap or stop
 * at the loop end. Stops fade the sources out over a few frames, and PlaySources shares the
 * fadeVolumes map with those fades so it can cancel them. UiHandler.instance takes every display
 * update and is already used in Start, so it must be set by then.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Audio;

/// <summary>
/// Awake publishes this component through the static instance field, so other scripts reach the
/// player without a reference.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
    #region PUBLIC_VARIABLES
    /// <summary>
    /// Assigned in Awake; a second AudioPlayer awakening later would replace it.
    /// </summary>
    public static AudioPlayer instance;
    /// <summary>
    /// These CanvasGroups are shown and hidden only through the Set*Panel methods below.
    /// </summary>
    public CanvasGroup mixPlayer;
    public CanvasGroup rythmPlayer;
    public CanvasGroup optionsPanel;
    public CanvasGroup settingsPanel;

    /// <summary>
    /// Serializable pair of a timestamp and a line of lyric text, editable in the Inspector.
    /// </summary>
    [System.Serializable]
    public class Lyrics
    {
        public int timestamp;
        public string text;
    }

    /// <summary>
    /// Groups the sources that play one song together; loads, seeks, pauses and stops set all eight
    /// of them so they stay in sync.
    /// </summary>
    [System.Serializable]
    public class AudioSourceHandler
    {
        /// <summary>
        /// masterSource plays the full mix and is the reference: its isPlaying and time drive the
        /// clock, and a null clip on it means no track is loaded.
        /// </summary>
        public AudioSource masterSource;
        public AudioSource rythmSource;

        public AudioSource drumSource;
        public AudioSource bassSource;
        public AudioSource leadSource;
        public AudioSource otherSource;
        public AudioSource vocalsSource;

        public AudioSource clickSource;

        /// <summary>
        /// Flipped by ToggleMasterSingleMode: true unmutes master and rythm and mutes the four
        /// stems, false does the reverse; vocals and click are not muted there.
        /// </summary>
        public bool isMasterPlayer;
        /// <summary>
        /// Chooses through the mixer which of master and rythm is audible; it starts true, so
        /// SetToggleMaster in Start sends the rythm group to minVol.
        /// </summary>
        public bool masterIsOn = true;
    }
    public AudioSourceHandler sources;


    [Header("Lyrics")]
    public TMP_Text lyricsBox; //on play screen at rythm/mix track track edge
    public TMP_Text bigLyricsBox; // on Player Screen at center

    
    [Header("Click Mixer")]
    public AudioMixer mixer;
    /// <summary>
    /// Read by ToggleClickVolume to pick the click group's mixer level.
    /// </summary>
    public Toggle clickToggle;

    /// <summary>
    /// emptyChords is shown in the chord view when a song has no downloaded chord sprite and when
    /// song info is cleared.
    /// </summary>
    [Header("Chords")]
    public Sprite emptyChords;

    #endregion

    #region PRIVATE_VARIABLES
    /// <summary>
    /// Songs the user has added, split by MyMedia.isMixTrack; the playlist loaders copy the checked
    /// ones into playList, whose indices currentTrack and trackHolderList follow.
    /// </summary>
    [Header("TRACKS")]
    public List<MyMedia> myMixList = new List<MyMedia>();

    public List<MyMedia> myRythmList = new List<MyMedia>();

    public List<MyMedia> playList = new List<MyMedia>();

    /// <summary>
    /// The TrackHolder chosen last; ChooseSelectedTrack deselects it when another one is picked.
    /// </summary>
    private TrackHolder selectedTrack;

    private int currentTrackTime; //current time of track playback in seconds
    private int currentFullTrackLength; //full track length in seconds
    private int currentTrack = 0; // index of song loaded and playing

    /// <summary>
    /// dragTimeSlider keeps ShowPlayTime from moving the time slider while the user holds it;
    /// HoldMusicSlider sets it and ChangeMusicTimePosition clears it.
    /// </summary>
    private bool dragTimeSlider, dragEndLoopSlider, dragStartLoopSlider;
    /// <summary>
    /// Loop bounds in whole seconds, truncated from slider fractions; LoadCurrentTrack resets them
    /// to 0 and the full length.
    /// </summary>
    private int startLoopTime, endLoopTime;
    /// <summary>
    /// When true, WaitForTrackToEnd seeks back to startLoopTime at the end bound instead of
    /// stopping.
    /// </summary>
    private bool isLoopingSegment = false;
    /// <summary>
    /// Keeps WaitForTrackToEnd polling while the sources are paused, because isPlaying reads false
    /// during a pause.
    /// </summary>
    private bool isPaused = false;
    /// <summary>
    /// Set true to make a running WaitForTrackToEnd leave its loop; the coroutine clears it on
    /// entry and on exit.
    /// </summary>
    private bool stopFlag = false;
    /// <summary>
    /// False while LoadCurrentTrack is swapping clips, true once it has finished.
    /// </summary>
    private bool trackLoaded = false;

    /// <summary>
    /// Exposed mixer levels for off and on; -80 is the AudioMixer's floor in decibels.
    /// </summary>
    private float minVol = -80, maxVol = -3;

    #endregion

    #region GUEST_LIST

    [Header("Downloaded")]
    public int downloadedSongs = 0;
    public int toBeDownloadedSong = 0;

    public TMP_Text downloadedText;
    public TMP_Text playlistDownloadedText;
    

    #endregion

    private void Awake()
    {
        instance = this;
    }
    private void Start()
    {
        // Shows the options panel, then flips isMasterPlayer; from its default of false this turns
        // master mode on, unmuting master and rythm and muting the stems.
        SetOptionsPanel(true);
        ToggleMasterSingleMode();
        // Beat toggles stay off until LoadCurrentTrack turns them on, because SetTimerByBeatToggle
        // needs a current playList entry.
        UiHandler.instance.ActivateBeatToggles(false);
        SetToggleMaster();/// has to be here for the AWAKE TOGGLES TO BE ON!!!!
    }


    #region FILL_AUDIO_SOURCE_HANDLER

    [HideInInspector]
    public List<TrackHolder> trackHolderList = new List<TrackHolder>();

    /// <summary>
    /// Downloads each missing part of one song in a fixed order and stores it on the MyMedia, so a
    /// repeat call fetches only what is still null; a step is skipped when its clip already exists
    /// or its URL is null. Any network or HTTP error logs and ends the coroutine at once: later
    /// parts stay unfetched, the holder's fill stays where it was and downloadedSongs is not
    /// raised.
    /// </summary>
    IEnumerator FillAudioSourceHandler(MyMedia media, MediaHolder holder)
    {
        // A mix song keeps the audio at rythmUrl as its separate rhythm track; any other song uses
        // that audio as its full track, and the mixMasterUrl step below then skips it.
        if (media.isMixTrack)
        {

            if (media.rythmTrack == null && media.rythmUrl != null)
            {
                // Requests the audio decoded as OGG Vorbis; the using block disposes the request
                // whether the step succeeds or ends early.
                using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(media.rythmUrl, AudioType.OGGVORBIS))
                {
                    yield return request.SendWebRequest();
                    {
                        if (request.isNetworkError || request.isHttpError)
                        {
                            Debug.LogError(request.error);
                            yield break;
                        }
                        else
                        {
                            media.rythmTrack = DownloadHandlerAudioClip.GetContent(request);
                        }
                    }
                }
            }
        }
        else if (!media.isMixTrack)
        {
            if (media.fullTrack == null && media.rythmUrl != null)
            {
                using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(media.rythmUrl, AudioType.OGGVORBIS))
                {
                    yield return request.SendWebRequest();
                    {
                        if (request.isNetworkError || request.isHttpError)
                        {
                            Debug.LogError(request.error);
                            yield break;
                        }
                        else
                        {
                            media.fullTrack = DownloadHandlerAudioClip.GetContent(request);
                        }
                    }
                }
            }
        }
        // Mix songs, and other songs that had no rythmUrl, take their full track from
        // mixMasterUrl.
        if (media.fullTrack == null && media.mixMasterUrl != null)
        {
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(media.mixMasterUrl, AudioType.OGGVORBIS))
            {
                yield return request.SendWebRequest();
                {
                    if (request.isNetworkError || request.isHttpError)
                    {
                        Debug.LogError(request.error);
                        yield break;
                    }
                    else
                    {
                        media.fullTrack = DownloadHandlerAudioClip.GetContent(request);
                    }
                }
            }
        }
        // Progress rises by a tenth per audio step, from 0.1 after the full track to 0.7 after the
        // other stem, whether or not the step fetched anything; after the chord image it jumps to
        // 1.
        holder.SetImageFillAmount(0.1f);

        if (media.vocalsLine == null && media.vocalUrl != null)
        {
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(media.vocalUrl, AudioType.OGGVORBIS))
            {
                yield return request.SendWebRequest();
                {
                    if (request.isNetworkError || request.isHttpError)
                    {
                        Debug.LogError(request.error);
                        yield break;
                    }
                    else
                    {
                        media.vocalsLine = DownloadHandlerAudioClip.GetContent(request);
                    }
                }
            }
        }
        holder.SetImageFillAmount(0.2f);

        if (media.clickLine == null && media.clickUrl != null)
        {
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(media.clickUrl, AudioType.OGGVORBIS))
            {
                yield return request.SendWebRequest();
                {
                    if (request.isNetworkError || request.isHttpError)
                    {
                        Debug.LogError(request.error);
                        yield break;
                    }
                    else
                    {
                        media.clickLine = DownloadHandlerAudioClip.GetContent(request);
                    }
                }
            }
        }
        holder.SetImageFillAmount(0.3f);

        if (media.leadLine == null && media.leadUrl != null)
        {
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(media.leadUrl, AudioType.OGGVORBIS))
            {
                yield return request.SendWebRequest();
                {
                    if (request.isNetworkError || request.isHttpError)
                    {
                        Debug.LogError(request.error);
                        yield break;
                    }
                    else
                    {
                        media.leadLine = DownloadHandlerAudioClip.GetContent(request);
                    }
                }
            }
        }
        holder.SetImageFillAmount(0.4f);

        if (media.drumLine == null && media.drumUrl != null)
        {
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(media.drumUrl, AudioType.OGGVORBIS))
            {
                yield return request.SendWebRequest();
                {
                    if (request.isNetworkError || request.isHttpError)
                    {
                        Debug.LogError(request.error);
                        yield break;
                    }
                    else
                    {
                        media.drumLine = DownloadHandlerAudioClip.GetContent(request);
                    }
                }
            }
        }
        holder.SetImageFillAmount(0.5f);

        if (media.bassLine == null && media.bassUrl != null)
        {
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(media.bassUrl, AudioType.OGGVORBIS))
            {
                yield return request.SendWebRequest();
                {
                    if (request.isNetworkError || request.isHttpError)
                    {
                        Debug.LogError(request.error);
                        yield break;
                    }
                    else
                    {
                        media.bassLine = DownloadHandlerAudioClip.GetContent(request);
                    }
                }
            }
        }
        holder.SetImageFillAmount(0.6f);

        if (media.otherLine == null && media.otherUrl != null)
        {
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(media.otherUrl, AudioType.OGGVORBIS))
            {
                yield return request.SendWebRequest();
                {
                    if (request.isNetworkError || request.isHttpError)
                    {
                        Debug.LogError(request.error);
                        yield break;
                    }
                    else
                    {
                        media.otherLine = DownloadHandlerAudioClip.GetContent(request);
                    }
                }
            }
        }
        holder.SetImageFillAmount(0.7f);

        // The chord image becomes a sprite covering the whole texture with a centred pivot.
        if (media.chordsSprite == null && media.chordsImageUrl != null)
        {
            using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(media.chordsImageUrl))
            {
                yield return request.SendWebRequest();
                {
                    if (request.isNetworkError || request.isHttpError)
                    {
                        Debug.LogError(request.error);
                        yield break;
                    }
                    else
                    {
                        Texture2D texture = DownloadHandlerTexture.GetContent(request);
                        media.chordsSprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    }
                }
            }
        }
        holder.SetImageFillAmount(1f);
        // Reached only when every step succeeded or was skipped, so failed songs are not counted.
        downloadedSongs++;
        UpdateDownloadText();

        yield return media;
    }

    #endregion

    /// <summary>
    /// Rebuilds playList from the mix songs whose addToPlayList is set, in list order, then shows
    /// the mix player, fills the playlist UI with type 0, hides the options panel and loads the
    /// entry at currentTrack; with nothing checked, LoadCurrentTrack returns at once.
    /// </summary>
    public void LoadMixPlaylist()
    {
        //clear
        playList.Clear();

        //add songs checked
        for (int i = 0; i < myMixList.Count; i++)
        {
            if (myMixList[i].addToPlayList)
                playList.Add(myMixList[i]);
        }
        //de/activate panels
        SetMixPanel(true);
        //set playlist objects
        SendPlayListData(true);
        //ACTIVATE GO BACK BUTTON
        SetOptionsPanel(false);
        //LOAD TRACK
        LoadCurrentTrack();
    }
    /// <summary>
    /// Same steps as LoadMixPlaylist for the rhythm list, with playlist type 1 and the mix panel
    /// hidden.
    /// </summary>
    public void LoadRythmPlaylist()
    {
        //clear
        playList.Clear();

        for (int i = 0; i < myRythmList.Count; i++)
        {
            if (myRythmList[i].addToPlayList)
                playList.Add(myRythmList[i]);
        }
        //set playlist objects
        SendPlayListData(false);

        SetMixPanel(false);
        //ACTIVATE GO BACK BUTTON
        SetOptionsPanel(false);

        //LOAD TRACK
        LoadCurrentTrack();



    }
    /// <summary>
    /// Each Set*Panel method sets alpha, raycast blocking and interactivity together, so a hidden
    /// panel also ignores clicks.
    /// </summary>
    public void SetOptionsPanel(bool isOn)
    {
        optionsPanel.alpha = isOn ? 1 : 0;
        optionsPanel.blocksRaycasts = isOn;
        optionsPanel.interactable = isOn;
    }
    public void SetMixPanel(bool isOn)
    {
        mixPlayer.alpha = isOn ? 1 : 0;
        mixPlayer.blocksRaycasts = isOn;
        mixPlayer.interactable = isOn;
    }
    public void SetRythmPanel(bool isOn)
    {
        rythmPlayer.alpha = isOn ? 1 : 0;
        rythmPlayer.blocksRaycasts = isOn;
        rythmPlayer.interactable = isOn;
    }
    /// <summary>
    /// Settings replaces the options and mix panels: opening it hides both, closing it shows both
    /// again, whatever was visible before.
    /// </summary>
    public void SetSettingsPanel(bool isOn)
    {
        settingsPanel.alpha = isOn ? 1 : 0;
        settingsPanel.blocksRaycasts = isOn;
        settingsPanel.interactable = isOn;

        SetOptionsPanel(!isOn);
        SetMixPanel(!isOn);
    }
    /// <summary>
    /// Formats the whole-second length as mm:ss plus the hundredths of the master clip's float
    /// length; a 185.5 s clip gives 03:05:50. Minutes wrap at 60, so hours are not shown. Verse
    /// markers are rebuilt here because this runs once per load.
    /// </summary>
    void ShowFullTrackLength()
    {
        int seconds = currentFullTrackLength % 60;
        int minutes = (currentFullTrackLength / 60) % 60;
        string playTime = minutes.ToString("D2") + ":" + seconds.ToString("D2") + ":" + Milliseconds(sources.masterSource.clip.length);

        SetVerseMarkers();
        //print on full timer box
        UiHandler.instance.SetFullTimeText(playTime);
    }
    /// <summary>
    /// Returns every marker to the pool, then places one slider per verse at verseStart over the
    /// whole-second length; a verse at 30 s in a 120 s song sits at 0.25. When the pool hands back
    /// null, that verse gets no marker.
    /// </summary>
    void SetVerseMarkers()
    {
        //turn off all verse markers
        UiHandler.instance.playerhandlerlist[UiHandler.instance.currentActivePlayer].versePool.DeActivateAllPooledObjects();
        for (int i = 0; i < playList[currentTrack].versesList.Count; i++)
        {
            GameObject go = UiHandler.instance.playerhandlerlist[UiHandler.instance.currentActivePlayer].versePool.GetPooledObject();
            if (go != null)
            {
                Slider verseMarker = go.GetComponent<Slider>();
                float versePos = playList[currentTrack].versesList[i].verseStart;
                
                verseMarker.value = versePos / currentFullTrackLength;
                go.SetActive(true);
            }
        }
    }
    #region PLAYER
    /// <summary>
    /// Clearing isPaused first means WaitForTrackToEnd keeps running only while the sources
    /// actually play.
    /// </summary>
    public void PlayCurrentTrack()
    {
        isPaused = false;
        PlaySources();
    }
    /// <summary>
    /// Swaps in every clip of playList[currentTrack] and resets the timing state; it does not start
    /// playback. The old sources are faded out first, and stopFlag ends any WaitForTrackToEnd still
    /// polling the old song.
    /// </summary>
    void LoadCurrentTrack()
    {
        if (playList.Count == 0)
            return;

        trackLoaded = false;

        UiHandler.instance.SwitchPlaySprite(true);

        // set audio sources;
        StopAudioSourceWithoutClicking(sources.masterSource);
        StopAudioSourceWithoutClicking(sources.rythmSource);
        StopAudioSourceWithoutClicking(sources.vocalsSource);
        StopAudioSourceWithoutClicking(sources.drumSource);
        StopAudioSourceWithoutClicking(sources.bassSource);
        StopAudioSourceWithoutClicking(sources.leadSource);
        StopAudioSourceWithoutClicking(sources.otherSource);
        StopAudioSourceWithoutClicking(sources.clickSource);

        // A running WaitForTrackToEnd leaves its loop on its next check and, unless segment
        // looping is on, then calls StopCurrentTrack.
        stopFlag = true;
        sources.masterSource.clip = playList[currentTrack].fullTrack;
        sources.rythmSource.clip = playList[currentTrack].rythmTrack;
        sources.vocalsSource.clip = playList[currentTrack].vocalsLine;
        sources.clickSource.clip = playList[currentTrack].clickLine;
        sources.leadSource.clip = playList[currentTrack].leadLine;
        sources.drumSource.clip = playList[currentTrack].drumLine;
        sources.bassSource.clip = playList[currentTrack].bassLine;
        sources.otherSource.clip = playList[currentTrack].otherLine;

        startLoopTime = 0;
        // Chained assignment: the loop end and the full length both take the clip length truncated
        // to whole seconds, so 185.5 becomes 185.
        endLoopTime = currentFullTrackLength = (int)playList[currentTrack].fullTrack.length;

        currentTrackTime = 0;

        sources.masterSource.time = currentTrackTime;
        sources.rythmSource.time = currentTrackTime;
        sources.vocalsSource.time = currentTrackTime;
        sources.drumSource.time = currentTrackTime;
        sources.bassSource.time = currentTrackTime;
        sources.leadSource.time = currentTrackTime;
        sources.otherSource.time = currentTrackTime;
        sources.clickSource.time = currentTrackTime;



        // Loop sliders are reset to the whole song to match startLoopTime and endLoopTime.
        UiHandler.instance.SetStartLoopTrackSlider(0f);
        UiHandler.instance.SetEndLoopTrackSlider(1f);
        // Runs after the position was zeroed, so a freshly loaded song starts at its beats8 point
        // and the clock shows that time.
        SetTimerByBeatToggle(8);
        UiHandler.instance.ActivateBeatToggles(true);
        SetSongInfos();
        // Comes last because it reads currentFullTrackLength and the versesList of the new entry.
        ShowFullTrackLength();

        //AFTER TRACK LOADED
        trackLoaded = true;
    }
    /// <summary>
    /// Returns when no track is loaded. Only while master is stopped does it set each fading source
    /// back to its pre-fade volume, clear the map and start all eight sources; clearing first makes
    /// every pending FadeOutAudioSource skip its Stop, so the new playback is not cut off. It then
    /// turns off the beat toggles and starts a new WaitForTrackToEnd by name.
    /// </summary>
    void PlaySources()
    {
        if (sources.masterSource.clip == null)
            return;
        if (!sources.masterSource.isPlaying)
        {
            //end the fades of an earlier stop, so that they stop nothing played now
            foreach (var fade in fadeVolumes)
                fade.Key.volume = fade.Value;
            fadeVolumes.Clear();
            //play sources
            sources.masterSource.Play();
            sources.rythmSource.Play();
            sources.vocalsSource.Play();
            sources.drumSource.Play();
            sources.bassSource.Play();
            sources.leadSource.Play();
            sources.otherSource.Play();
            sources.clickSource.Play();

            UiHandler.instance.SwitchPlaySprite(false);
        }
        UiHandler.instance.ActivateBeatToggles(false);
        StartCoroutine("WaitForTrackToEnd");
    }
    /// <summary>
    /// Polls once per frame while master plays and no stop is flagged, or while paused. At
    /// endLoopTime it seeks every source back to startLoopTime when segment looping is on;
    /// otherwise, if the UI loop slider is active, it stops after 0.1 s. When the loop ends without
    /// segment looping, it waits 0.1 s and calls StopCurrentTrack.
    /// </summary>
    IEnumerator WaitForTrackToEnd()
    {
        stopFlag = false;
        while ((!stopFlag && sources.masterSource.isPlaying) || isPaused)
        {
            // With looping on and a range of 40 to 60, the first frame at which the whole-second
            // time reaches 60 seeks all sources to 40.
            if (isLoopingSegment && currentTrackTime >= endLoopTime)
            {
                sources.masterSource.time = startLoopTime;
                sources.rythmSource.time = startLoopTime;
                sources.vocalsSource.time = startLoopTime;
                sources.bassSource.time = startLoopTime;
                sources.leadSource.time = startLoopTime;
                sources.drumSource.time = startLoopTime;
                sources.otherSource.time = startLoopTime;
                sources.clickSource.time = startLoopTime;
            }
            else if (UiHandler.instance.GetLoopSliderState() && currentTrackTime >= endLoopTime)
            {
                yield return new WaitForSeconds(0.1f);
                StopCurrentTrack();
                yield break;
            }
            // Truncated to whole seconds, so loop and lyric checks work at one-second resolution.
            currentTrackTime = (int)sources.masterSource.time;
            ShowPlayTime();

            yield return null;
        }
        if (!isLoopingSegment)
        {
            yield return new WaitForSeconds(0.1f);
            StopCurrentTrack();
        }
        stopFlag = false;
    }


    #region NAVTRAX
    /// <summary>
    /// Stops, advances currentTrack and wraps to 0 after the last entry (with 3 songs, 2 goes to
    /// 0), then loads, highlights and plays it; trackHolderList must line up with playList indices.
    /// </summary>
    public void NextTrack()
    {
        if (sources.masterSource.clip == null)
            return;
        StopCurrentTrack();
        currentTrack++;
        if (currentTrack > playList.Count - 1)
            currentTrack = 0;
        ChooseSelectedTrack(currentTrack, trackHolderList[currentTrack]);
        trackHolderList[currentTrack].HighLightSong();
        PlayCurrentTrack();
    }
    /// <summary>
    /// Mirror of NextTrack: index 0 wraps to playList.Count - 1.
    /// </summary>
    public void PreviousTrack()
    {
        if (sources.masterSource.clip == null)
            return;
        StopCurrentTrack();
        currentTrack--;
        if (currentTrack < 0)
            currentTrack = playList.Count - 1;
        ChooseSelectedTrack(currentTrack, trackHolderList[currentTrack]);
        trackHolderList[currentTrack].HighLightSong();
        PlayCurrentTrack();
    }
    #endregion

    /// <summary>
    /// Writes mm:ss from the whole-second time plus hundredths from master's float time, moves the
    /// time slider unless the user is dragging it, and refreshes the lyrics; 75 s into a 150 s song
    /// puts the slider at 0.5.
    /// </summary>
    void ShowPlayTime()
    {
        int seconds = currentTrackTime % 60;
        int minutes = (currentTrackTime / 60) % 60;
        string playTime = minutes.ToString("D2") + ":" + seconds.ToString("D2") + ":" + Milliseconds(sources.masterSource.time);
        UiHandler.instance.SetCurrentTimeText(playTime);

        if (!dragTimeSlider)
            UiHandler.instance.SetTimeTrackSlider((float)currentTrackTime / currentFullTrackLength);

        UpdateLyrics();
    }
    /// <summary>
    /// Rounds to two decimals with the invariant culture, so the separator is always '.', and keeps
    /// the digits after it; 83.456 gives "46", and zero or a negative value gives "00".
    /// </summary>
    string Milliseconds(float _time)
    {
        if (_time > 0)
        {
            return (_time).ToString("0.00",
                System.Globalization.CultureInfo.InvariantCulture).Split('.', System.StringSplitOptions.None)[1];
        }
        return "00";
    }
    /// <summary>
    /// Clears isPaused even when no track is loaded. Otherwise it fades all sources out, flags
    /// WaitForTrackToEnd to stop, rewinds to startLoopTime when the UI loop slider is active or to
    /// 0 when it is not, and puts the play sprite and beat toggles back.
    /// </summary>
    public void StopCurrentTrack()
    {
        isPaused = false;
        if (sources.masterSource.clip == null)
            return;

        StopAudioSourceWithoutClicking(sources.masterSource);
        StopAudioSourceWithoutClicking(sources.rythmSource);
        StopAudioSourceWithoutClicking(sources.vocalsSource);
        StopAudioSourceWithoutClicking(sources.drumSource);
        StopAudioSourceWithoutClicking(sources.bassSource);
        StopAudioSourceWithoutClicking(sources.leadSource);
        StopAudioSourceWithoutClicking(sources.otherSource);
        StopAudioSourceWithoutClicking(sources.clickSource);

        stopFlag = true;
        if (UiHandler.instance.GetLoopSliderState())
            currentTrackTime = startLoopTime;
        else
            currentTrackTime = 0;
        sources.masterSource.time = currentTrackTime;
        sources.rythmSource.time = currentTrackTime;
        sources.vocalsSource.time = currentTrackTime;
        sources.bassSource.time = currentTrackTime;
        sources.leadSource.time = currentTrackTime;
        sources.drumSource.time = currentTrackTime;
        sources.otherSource.time = currentTrackTime;
        sources.clickSource.time = currentTrackTime;

        ShowPlayTime();
        UiHandler.instance.SwitchPlaySprite(true);
        UiHandler.instance.ActivateBeatToggles(true);

    }
    Dictionary<AudioSource, float> fadeVolumes = new Dictionary<AudioSource, float>(); // volume of each fading source before its fade
    /// <summary>
    /// Starts a fade only when this source has none pending, so two stops in a row, as NextTrack
    /// followed by LoadCurrentTrack makes, don't record a volume already partly lowered as the one
    /// to restore.
    /// </summary>
    void StopAudioSourceWithoutClicking(AudioSource _source)
    {
        if (!fadeVolumes.ContainsKey(_source))
            StartCoroutine(FadeOutAudioSource(_source, 0.2f));

    }
    /// <summary>
    /// Lowers the volume by decreasePerFrame each frame, about five frames from 1, then stops the
    /// source and restores the recorded volume so the next Play is at its old level. If PlaySources
    /// removes the entry meanwhile, the loop ends early, Stop is skipped and the volume is still
    /// restored.
    /// </summary>
    IEnumerator FadeOutAudioSource(AudioSource _source, float decreasePerFrame = 0.2f)
    {
        float originalVolume = fadeVolumes[_source] = _source.volume;
        while (_source.volume > 0 && fadeVolumes.ContainsKey(_source))
        {
            _source.volume -= decreasePerFrame;
            yield return null;
        }
        if (fadeVolumes.Remove(_source))
            _source.Stop();
        _source.volume = originalVolume;
    }
    /// <summary>
    /// isPaused keeps WaitForTrackToEnd waiting instead of treating the non-playing master as the
    /// end of the song.
    /// </summary>
    public void PauseCurrentTrack()
    {
        isPaused = true;
        sources.masterSource.Pause();
        sources.rythmSource.Pause();
        sources.vocalsSource.Pause();
        sources.drumSource.Pause();
        sources.bassSource.Pause();
        sources.leadSource.Pause();
        sources.otherSource.Pause();
        sources.clickSource.Pause();
        UiHandler.instance.SwitchPauseSprite(false);
    }
    /// <summary>
    /// Resumes all eight sources from their paused positions.
    /// </summary>
    void UnPauseCurrentTrack()
    {
        sources.masterSource.UnPause();
        sources.rythmSource.UnPause();
        sources.vocalsSource.UnPause();
        sources.drumSource.UnPause();
        sources.bassSource.UnPause();
        sources.leadSource.UnPause();
        sources.otherSource.UnPause();
        sources.clickSource.UnPause();
    }
    #region VOLUME
    /// <summary>
    /// Per-source volume from the UI, on the AudioSource scale of 0 to 1, separate from the mixer
    /// group levels.
    /// </summary>
    public void SetMasterVolume(float vol)
    {
        sources.masterSource.volume = vol;
    }
    public void SetRythmVolume(float vol)
    {
        sources.rythmSource.volume = vol;
    }
    public void SetVocalVolume(float vol)
    {
        sources.vocalsSource.volume = vol;
    }
    public void SetLeadVolume(float vol)
    {
        sources.leadSource.volume = vol;
    }
    public void SetOtherVolume(float vol)
    {
        sources.otherSource.volume = vol;
    }
    public void SetBassVolume(float vol)
    {
        sources.bassSource.volume = vol;
    }
    public void SetDrumVolume(float vol)
    {
        sources.drumSource.volume = vol;
    }
    #endregion
    /// <summary>
    /// Flips which full mix, master or rythm, is heard and applies it through the mixer.
    /// </summary>
    public void ToggleMasterRythm()
    {
        sources.masterIsOn = !sources.masterIsOn;
        SetToggleMaster();
    }
    /// <summary>
    /// Makes one of the two full-mix groups audible: with master on, RythmTrackVolume goes to -80
    /// and MasterTrackVolume to -3, and with it off they swap. UiHandler gets the new state in both
    /// cases.
    /// </summary>
    void SetToggleMaster()
    {
        if (sources.masterIsOn)
        {
            mixer.SetFloat("RythmTrackVolume", minVol);
            mixer.SetFloat("MasterTrackVolume", maxVol);
            UiHandler.instance.ToggleMasterRythm(sources.masterIsOn);
        }
        else
        {
            mixer.SetFloat("RythmTrackVolume", maxVol);
            mixer.SetFloat("MasterTrackVolume", minVol);
            UiHandler.instance.ToggleMasterRythm(sources.masterIsOn);
        }
    }
    /// <summary>
    /// Switches between full-mix mode and stem mode by muting one set of sources and unmuting the
    /// other, then tells UiHandler both flags.
    /// </summary>
    public void ToggleMasterSingleMode()
    {
        sources.isMasterPlayer = !sources.isMasterPlayer;
        if (sources.isMasterPlayer)
        {
            sources.masterSource.mute = false;
            sources.rythmSource.mute = false;
            sources.drumSource.mute = true;
            sources.bassSource.mute = true;
            sources.leadSource.mute = true;
            sources.otherSource.mute = true;
            UiHandler.instance.ToggleMasterToSingle(sources.isMasterPlayer, sources.masterIsOn);
        }
        else
        {
            sources.masterSource.mute = true;
            sources.rythmSource.mute = true;
            sources.drumSource.mute = false;
            sources.bassSource.mute = false;
            sources.leadSource.mute = false;
            sources.otherSource.mute = false;
            UiHandler.instance.ToggleMasterToSingle(sources.isMasterPlayer, sources.masterIsOn);
        }
    }
    #region TIMING_LOOP_SYSTEM
    //CLICK SLIDER FUNCTIONS
    public void ChangeMusicTimePosition()
    {
        // Seeks to the slider fraction of the whole-second length, so 0.5 of 200 s gives 100. A
        // target past the loop end resets the end to the full length, and one before the loop
        // start resets the start to 0. The clock is redrawn here only when stopped, because the
        // polling coroutine redraws it during playback.
        currentTrackTime = (int)(currentFullTrackLength * UiHandler.instance.GetTimeTrackSliderValue());
        if (currentTrackTime > endLoopTime)
        {
            endLoopTime = currentFullTrackLength;
            UiHandler.instance.SetEndLoopTrackSlider(1f);
        }
        if (currentTrackTime < startLoopTime)
        {
            startLoopTime = 0;
            UiHandler.instance.SetStartLoopTrackSlider(0f);
        }
        if (!sources.masterSource.isPlaying)
            ShowPlayTime();

        sources.masterSource.time = currentTrackTime;
        sources.rythmSource.time = currentTrackTime;
        sources.vocalsSource.time = currentTrackTime;
        sources.drumSource.time = currentTrackTime;
        sources.bassSource.time = currentTrackTime;
        sources.leadSource.time = currentTrackTime;
        sources.otherSource.time = currentTrackTime;
        sources.clickSource.time = currentTrackTime;
        dragTimeSlider = false;

    }
    public void HoldMusicSlider()
    {
        // Set when the user grabs the time slider so playback stops moving it until release.
        dragTimeSlider = true;
    }
    //LOOP START SLIDER FUNCTIONS
    public void HoldStartLoopSlider()
    {
        // Label only while dragging: it uses the float clip length, so 0.5 of 185.5 s is 92.75,
        // shown as 01:32:75; SetStartLoopTime commits the value on release.
        float loopStart = sources.masterSource.clip.length * UiHandler.instance.GetStartLoopTrackSliderValue();
        int totalSeconds = (int)loopStart;
        int seconds = (int)loopStart % 60;
        int minutes = (totalSeconds / 60) % 60;
        string timerTag = minutes.ToString("D2") + ":" + seconds.ToString("D2") + ":" + Milliseconds(loopStart);

        UiHandler.instance.SetStartLoopText(timerTag);
        dragStartLoopSlider = true;

    }
    public void SetStartLoopTime()
    {
        // Commits the start in whole seconds and moves the playhead and the time slider there. If
        // the end now lies before it, the end is raised to the start and the end slider copies the
        // start slider.
        startLoopTime = (int)(currentFullTrackLength * UiHandler.instance.GetStartLoopTrackSliderValue());
        currentTrackTime = startLoopTime;

        sources.masterSource.time = currentTrackTime;
        sources.rythmSource.time = currentTrackTime;
        sources.vocalsSource.time = currentTrackTime;
        sources.drumSource.time = currentTrackTime;
        sources.bassSource.time = currentTrackTime;
        sources.leadSource.time = currentTrackTime;
        sources.otherSource.time = currentTrackTime;
        sources.clickSource.time = currentTrackTime;
        UiHandler.instance.SetTimeTrackSlider(UiHandler.instance.GetStartLoopTrackSliderValue());
        if (endLoopTime < startLoopTime)
        {
            endLoopTime = startLoopTime;
            UiHandler.instance.SetEndLoopTrackSlider(UiHandler.instance.playerhandlerlist[UiHandler.instance.currentActivePlayer].startLoopTimeSlider.value);
        }
        dragStartLoopSlider = false;
    }

    //LOOP END SLIDER
    public void HoldLoopSlider()
    {
        // Label-only counterpart for the end slider, formatted the same way as in
        // HoldStartLoopSlider.
        float loopEnd = sources.masterSource.clip.length * UiHandler.instance.GetEndLoopTrackSliderValue();
        int totalSeconds = (int)loopEnd;
        int seconds = (int)loopEnd % 60;
        int minutes = (totalSeconds / 60) % 60;
        string timerTag = minutes.ToString("D2") + ":" + seconds.ToString("D2") + ":" + Milliseconds(loopEnd);
        UiHandler.instance.SetEndLoopText(timerTag);
        dragEndLoopSlider = true;

    }
    public void SetEndLoopTime()
    {
        // An end before the current position is raised to it and the end slider copies the time
        // slider, so the playhead never lies past the committed end; an end of 30 with the
        // playhead at 45 becomes 45.
        endLoopTime = (int)(currentFullTrackLength * UiHandler.instance.GetEndLoopTrackSliderValue());

        if (endLoopTime < currentTrackTime)
        {
            endLoopTime = currentTrackTime;
            UiHandler.instance.SetEndLoopTrackSlider(UiHandler.instance.playerhandlerlist[UiHandler.instance.currentActivePlayer].trackTimeSlider.value);
        }
        dragEndLoopSlider = false;
    }
    public void ActivateSegmentLooping(bool on)
    {
        // Read by WaitForTrackToEnd each frame and after its loop ends.
        isLoopingSegment = on;
    }
    #endregion
    #endregion

    #region SONG
    /// <summary>
    /// Makes songId current, deselects the previously chosen TrackHolder unless it is the same one,
    /// and loads the track without playing it.
    /// </summary>
    public void ChooseSelectedTrack(int songId, TrackHolder selTrack)
    {
        currentTrack = songId;
        if (selectedTrack != null && selectedTrack != selTrack)
            selectedTrack.DeselectThisSong();

        selectedTrack = selTrack;
        LoadCurrentTrack();
    }
    public TrackHolder GetSelectedTrack()
    {
        return selectedTrack;
    }

    void SetSongInfos()
    {
        // Falls back to emptyChords when the song's chord image was not downloaded.
        Sprite chords = playList[currentTrack].chordsSprite != null ? playList[currentTrack].chordsSprite : emptyChords;
        UiHandler.instance.SetSongInfos(playList[currentTrack].trackName, playList[currentTrack].artistName, playList[currentTrack].tuning,
            playList[currentTrack].capo, playList[currentTrack].chords, playList[currentTrack].artistImage, chords);
    }
    /// <summary>
    /// Detaches every clip, which makes PlaySources, NextTrack, PreviousTrack and StopCurrentTrack
    /// return early, and blanks song info and both lyric boxes.
    /// </summary>
    public void UnSetSongInfos()
    {
        sources.bassSource.clip = null;
        sources.drumSource.clip = null;
        sources.masterSource.clip = null;
        sources.leadSource.clip = null;
        sources.otherSource.clip = null;
        sources.clickSource.clip = null;
        sources.rythmSource.clip = null;
        sources.vocalsSource.clip = null;

        UiHandler.instance.SetSongInfos("", "", "", "", "", null, emptyChords);

        lyricsBox.text = "";
        bigLyricsBox.text = "";
    }
    void SendPlayListData(bool isMixTrack)
    {
        // Replaces the playlist UI rows with one per playList entry, passing its index and 0 for
        // mix or 1 for rhythm songs.
        UiHandler.instance.DeletePlayListItems();
        for (int i = 0; i < playList.Count; i++)
        {
            UiHandler.instance.CreatePlayList(playList[i].artistName, playList[i].trackName, i, isMixTrack ? 0 : 1, playList[i].artistImage);
        }
    }
    public void PlaySpecificTile(int id)
    {
        // Plays the track already loaded at currentTrack.
        PlayCurrentTrack();
    }
    IEnumerator PrepareSpecificSong()
    {
        ChooseSelectedTrack(currentTrack, trackHolderList[currentTrack]);

        if (!trackLoaded)
            yield return null;

        PlayCurrentTrack();
    }
    /// <summary>
    /// Seeks all sources to one of the song's preset start points: 0, 4 and 8 pick beats0, beats4
    /// and beats8, and any other option changes nothing. currentTrackTime keeps the truncated
    /// seconds while the sources get the exact float time.
    /// </summary>
    public void SetTimerByBeatToggle(int option)
    {
        switch (option)
        {
            case 0:
                currentTrackTime = (int)playList[currentTrack].beats0;

                sources.masterSource.time = playList[currentTrack].beats0;
                sources.rythmSource.time = playList[currentTrack].beats0;
                sources.drumSource.time = playList[currentTrack].beats0;
                sources.bassSource.time = playList[currentTrack].beats0;
                sources.leadSource.time = playList[currentTrack].beats0;
                sources.otherSource.time = playList[currentTrack].beats0;
                sources.vocalsSource.time = playList[currentTrack].beats0;
                sources.clickSource.time = playList[currentTrack].beats0;
                ShowPlayTime();
                break;
            case 4:
                currentTrackTime = (int)playList[currentTrack].beats4;

                sources.masterSource.time = playList[currentTrack].beats4;
                sources.rythmSource.time = playList[currentTrack].beats4;
                sources.drumSource.time = playList[currentTrack].beats4;
                sources.bassSource.time = playList[currentTrack].beats4;
                sources.leadSource.time = playList[currentTrack].beats4;
                sources.otherSource.time = playList[currentTrack].beats4;
                sources.vocalsSource.time = playList[currentTrack].beats4;
                sources.clickSource.time = playList[currentTrack].beats4;
                ShowPlayTime();
                break;
            case 8:
                currentTrackTime = (int)playList[currentTrack].beats8;

                sources.masterSource.time = playList[currentTrack].beats8;
                sources.rythmSource.time = playList[currentTrack].beats8;
                sources.drumSource.time = playList[currentTrack].beats8;
                sources.bassSource.time = playList[currentTrack].beats8;
                sources.leadSource.time = playList[currentTrack].beats8;
                sources.otherSource.time = playList[currentTrack].beats8;
                sources.vocalsSource.time = playList[currentTrack].beats8;
                sources.clickSource.time = playList[currentTrack].beats8;
                ShowPlayTime();
                break;
        }
    }
    /// <summary>
    /// Toggles membership: media already in the chosen list is removed, otherwise it is added.
    /// </summary>
    public void AddOrRemoveMediaToList(bool isMix, MyMedia myMedia)
    {
        if (isMix)
        {
            if (!myMixList.Contains(myMedia))
                myMixList.Add(myMedia);
            else
                myMixList.Remove(myMedia);

        }
        else if (!isMix)
        {
            if (!myRythmList.Contains(myMedia))
                myRythmList.Add(myMedia);
            else
                myRythmList.Remove(myMedia);
        }
    }
    /// <summary>
    /// Adds to the list that matches the media's own isMixTrack, ignoring duplicates, then
    /// refreshes the counter because the total has grown.
    /// </summary>
    public void AddMediaToMixList(MyMedia myMedia)
    {
        if (myMedia.isMixTrack)
        {
            if (!myMixList.Contains(myMedia))
                myMixList.Add(myMedia);
        }
        else if (!myMedia.isMixTrack)
        {
            if (!myRythmList.Contains(myMedia))
                myRythmList.Add(myMedia);
        }

        UpdateDownloadText();

    }
    /// <summary>
    /// Removes the media from whichever song list holds it.
    /// </summary>
    public void RemoveMediaFromMixList(MyMedia myMedia)
    {
        if (myMixList.Contains(myMedia))
            myMixList.Remove(myMedia);

        if (myRythmList.Contains(myMedia))
            myRythmList.Remove(myMedia);
    }
    #endregion
    #region LyricsRegion
    /// <summary>
    /// Clears both boxes, then shows the first verse whose start is at or before the current second
    /// and whose end is after it; with verses from 10 to 20 and from 20 to 30, second 20 shows the
    /// second one. Between verses both boxes stay blank.
    /// </summary>
    void UpdateLyrics()
    {
        lyricsBox.text = "";
        bigLyricsBox.text = "";
        for (int i = 0; i < playList[currentTrack].versesList.Count; i++)
        {
            if (currentTrackTime >= playList[currentTrack].versesList[i].verseStart)
            {
                if (currentTrackTime < playList[currentTrack].versesList[i].verseEnd)
                {
                    lyricsBox.text = playList[currentTrack].versesList[i].verseLyrics;
                    bigLyricsBox.text = playList[currentTrack].versesList[i].verseLyrics;
                    return;
                }
            }
        }
    }

    #endregion
    #region CLICK_MIXER
    public void ToggleClickVolume()
    {
        // Sets the click group to -3 when the toggle is on and to the -80 floor when it is off.
        if(clickToggle.isOn)
            mixer.SetFloat("ClickVolume", maxVol);
        else
            mixer.SetFloat("ClickVolume", minVol);

    }
    #endregion
    #region DOWNLOADED_REGION
    /// <summary>
    /// Pending downloads, taken front first by DownloadMedia.
    /// </summary>
    List<ItemToDownload> downloadList = new List<ItemToDownload>();

    public class ItemToDownload
    {
        public MyMedia media;
        public MediaHolder holder;

    }
    /// <summary>
    /// Queues the pair and starts a DownloadMedia run; if one is already working, the new run exits
    /// at once and the running loop picks the item up.
    /// </summary>
    public void DownloadThisMedia(MyMedia media, MediaHolder holder)
    {
        ItemToDownload item = new ItemToDownload();
        item.media = media;
        item.holder = holder;

        downloadList.Add(item);

        StartCoroutine(DownloadMedia());
    }
    /// <summary>
    /// True while a DownloadMedia loop is draining the queue, so a second loop doesn't start.
    /// </summary>
    bool isDownloading = false;
    /// <summary>
    /// Takes items front first and waits for each FillAudioSourceHandler to finish, whether it
    /// succeeds or not, before starting the next, so songs download one at a time.
    /// </summary>
    IEnumerator DownloadMedia()
    {
        if (isDownloading)
        {
            yield break;
        }
        isDownloading = true;
        while(downloadList.Count > 0)
        {
            ItemToDownload item = downloadList[0];
            downloadList.RemoveAt(0);

            yield return StartCoroutine(FillAudioSourceHandler(item.media, item.holder));
        }
        isDownloading = false;
    }

    void UpdateDownloadText()
    {
        // Both labels show finished downloads over the combined size of both song lists, for
        // example 3 / 7.
        downloadedText.text = downloadedSongs.ToString() + " / " + (myMixList.Count + myRythmList.Count).ToString();
        playlistDownloadedText.text = downloadedSongs.ToString() + " / " + (myMixList.Count + myRythmList.Count).ToString();
    }
    /// <summary>
    /// Counts one more song as downloaded without fetching anything, then refreshes both labels.
    /// </summary>
    public void UpdatedGuestDownloadText()
    {
        downloadedSongs += 1;
        UpdateDownloadText();
    }
    #endregion
}
