/*
 * Drives the music player's interface, pairing UI widgets with calls into AudioPlayer.instance for
 * volume, mute, looping and playback; a static instance set in Awake lets other scripts reach it.
 * Per-player widgets live in PlayerHandler entries, and nearly every method acts on the entry
 * chosen by currentActivePlayer, which CreatePlayList sets. ToggleMute caches mute states for the
 * master and four stem sources by source name, so that switching between master and per-stem
 * mixing can reapply them. Loop-range editing and segment looping are two separate toggles, each
 * with its own flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UiHandler : MonoBehaviour
{
    int currentId;
    /// <summary>
    /// Assigned in Awake, so scripts on other objects can use it from their Start onward; if two
    /// UiHandlers exist, the one whose Awake runs last wins.
    /// </summary>
    public static UiHandler instance;

    public List<PlayerHandler> playerhandlerlist = new List<PlayerHandler>();

    public Sprite mixerOnSprite, mixerOffSprite;

    [Header("Mixer Volume Sliders")]
    public Slider masterVolume;
    public Slider vocalVolume, drumVolume, bassVolume, leadVolume, otherVolume;

    [Header ("Rythm Volume Sliders")]
    public Slider r_masterVolume;
    public Slider r_vocalVolume;

    bool loopSliderOn, loopingActive;


    [Header("Song Info")]
    public Text currentSong;
    public Text artistName;

    [Header("PlayList")]
    public GameObject trackPrefab;

    [Header("Fill of the Sliders")]
    
    public Image[] sliderFills;
    public Image vocalFillImage;
    public Color offColor, onColor;

    [Header("Mute Button Sprites")]
    public Sprite muteOnSprite;
    public Sprite muteOffSprite;
    /// <summary>
    /// Last mute state per source as recorded by ToggleMute; ToggleMasterToSingle writes these back
    /// to the sources when changing mode.
    /// </summary>
    bool muteDrumState, muteBassState, muteLeadState, muteOtherState, muteVocalState, muteMasterState;

    [Header("Back Buttons")]
    public Button backToOptionsPanel;
    public Button rythmBackToOptionsPanel;

    /// <summary>
    /// Track row objects made by CreatePlayList, kept so DeletePlayListItems can destroy them.
    /// </summary>
    List<GameObject> holderList = new List<GameObject>();


    /// <summary>
    /// Serializable so each list entry can be filled in the Inspector; it holds only references to
    /// one player's widgets and sprites, with no logic of its own.
    /// </summary>
    [System.Serializable]
    public class PlayerHandler
    {

        public string playerName;
        [Header("Times")]
        public Text currentTimeText;
        public Text fullTimeText;
        public Text startLoopTimeText, endLoopTimeText;


        [Header("Bottom Text Field")]
        public Text bottomCurrentSong;

        [Header("Play Button")]
        public Image playButtonImage;
        public Sprite playOnSprite, playOffSprite;

        [Header("Pause Button")]
        public Image pauseButtonImage;
        public Sprite pauseOnSprite, pauseOffSprite;

        [Header("Stop Button")]
        public Image stopButtonImage;
        public Sprite stopOnSprite, stopOffSprite;

        [Header("Master Track Time")]
        public Slider trackTimeSlider;
        public Slider startLoopTimeSlider, endLoopTimeSlider;


        [Header("PlayList")]
        public Transform playerGrid;

        [Header("Looping")]
        [Tooltip("Sprite of the clip to show the on state")]public Sprite loopStateOnSprite;
        public Sprite loopStateOffSprite;
        [Space]public Sprite loopActiveOnSprite;
        public Sprite loopActiveOffSprite;
        [Space]public Image loopStateImage;

        public Image loopActivateImage;
        [Space]public Image startLoopHandleImage;
        public Image endLoopHandleImage;
        public GameObject loopFill;
        [Space]public Sprite endLoopHandleOffSprite;
        public Sprite endLoopHandleOnSprite;
        [Space] public Sprite startloopHandleOffSprite;
        public Sprite startloopHandleOnSprite;

        [Header("Mute Buttons")]
        public Button muteButtonDrums;
        public Button muteButtonBass, muteButtonLead, muteButtonOther, muteButtonVocal, muteButtonRythm, muteButtonMaster;

        [Header("Toggle Beats")]
        public Toggle zeroBeats;
        public Toggle fourBeats;
        public Toggle eightBeats;

        [Header("Verses")]
        public VersePool versePool;

        [Header("Info Bar")]
        public TMP_Text artistText;
        public TMP_Text songText, tuningText, capoText, chordsText;

        [Header("Background Artist Image")]
        public Image backgroundArtistImage;
        public Image chordsImage;

        [Header("BL Bar")]
        public TMP_Text blArtistText;
        public TMP_Text blSongText, blTuningText, blCapoText, blChordsText;

        [Space]
        public Image blBackgroundArtistImage;

        [Header("Big Lyrics Window")]
        public Image bigChordsImage;
    }
    /// <summary>
    /// Index into playerhandlerlist for every per-player call; it must be a valid index, or those
    /// calls throw.
    /// </summary>
    [HideInInspector]
    public int currentActivePlayer;


    void Awake()
    {
        instance = this;    
    }

    /// <summary>
    /// Pushes the sliders' starting values to AudioPlayer so the audio matches the UI. Because
    /// loopSliderOn starts false, it also locks both loop sliders and hides the loop fill on the
    /// first player.
    /// </summary>
    void Start()
    {

        AudioPlayer.instance.SetMasterVolume(masterVolume.value);
        AudioPlayer.instance.SetBassVolume(bassVolume.value);
        AudioPlayer.instance.SetDrumVolume(drumVolume.value);
        AudioPlayer.instance.SetLeadVolume(leadVolume.value);
        AudioPlayer.instance.SetOtherVolume(otherVolume.value);
        playerhandlerlist[currentActivePlayer].endLoopTimeSlider.interactable = loopSliderOn;
        playerhandlerlist[currentActivePlayer].startLoopTimeSlider.interactable = loopSliderOn;
        playerhandlerlist[0].loopFill.SetActive(loopSliderOn);
    }

    public void SetCurrentTimeText(string showTime)
    {
        playerhandlerlist[currentActivePlayer].currentTimeText.text = showTime;
    }

    public void SetFullTimeText (string fullTime)
    {
        playerhandlerlist[currentActivePlayer].fullTimeText.text = fullTime;
    }

    /// <summary>
    /// Puts the three transport buttons into a one-hot state: play gets the flag as given, while
    /// stop and pause get the opposite; the back button follows the same flag.
    /// </summary>
    public void SwitchPlaySprite(bool on)
    {
        SwitchPlayButton(on);
        SwitchStopButton(!on);
        SwitchPauseButton(!on);
        backToOptionsPanel.interactable = on;
    }

    /// <summary>
    /// Same pattern with pause as the lead button; the back button is left as it is.
    /// </summary>
    public void SwitchPauseSprite(bool on)
    {
        SwitchPauseButton(on);
        SwitchStopButton(!on);
        SwitchPlayButton(!on);
    }


    /// <summary>
    /// In both branches the master slider takes masterOn. The rhythm master slider is enabled only
    /// when masterOn is false and is never disabled here. The four stem sliders and their mute
    /// buttons are always locked.
    /// </summary>
    public void ToggleMasterRythm(bool masterOn)
    {
        if (masterOn)
        { 
            masterVolume.interactable = masterOn;
        }
        else
        {
            masterVolume.interactable = masterOn;
            r_masterVolume.interactable = !masterOn;
        }
        drumVolume.interactable = false;
        bassVolume.interactable = false;
        otherVolume.interactable = false;
        leadVolume.interactable = false;

        
        playerhandlerlist[currentActivePlayer].muteButtonDrums.interactable = false;
        playerhandlerlist[currentActivePlayer].muteButtonBass.interactable = false;
        playerhandlerlist[currentActivePlayer].muteButtonLead.interactable = false;
        playerhandlerlist[currentActivePlayer].muteButtonOther.interactable = false;
    }

    /// <summary>
    /// Mixer mode locks the stems, sets the master slider from masterOn and restores the cached
    /// master mute. Otherwise the master slider is locked, and drums, bass, lead and other get
    /// their sliders, mute buttons and cached mute states back. Vocal controls are not touched
    /// either way.
    /// </summary>
    public void ToggleMasterToSingle(bool mixerOn, bool masterOn)
    {
        if (mixerOn)
        {
            masterVolume.interactable = masterOn;
            AudioPlayer.instance.sources.masterSource.mute = muteMasterState;
              
            drumVolume.interactable = false;
            bassVolume.interactable = false;
            otherVolume.interactable = false;
            leadVolume.interactable = false;

           
            playerhandlerlist[currentActivePlayer].muteButtonDrums.interactable = false;
            playerhandlerlist[currentActivePlayer].muteButtonBass.interactable = false;
            playerhandlerlist[currentActivePlayer].muteButtonLead.interactable = false;
            playerhandlerlist[currentActivePlayer].muteButtonOther.interactable = false;
        }
        else
        {
            masterVolume.interactable = false;
            drumVolume.interactable = true;
            AudioPlayer.instance.sources.drumSource.mute = muteDrumState;

            bassVolume.interactable = true;
            AudioPlayer.instance.sources.bassSource.mute = muteBassState;

            otherVolume.interactable = true;
            AudioPlayer.instance.sources.otherSource.mute = muteOtherState;
            
            leadVolume.interactable = true;
            AudioPlayer.instance.sources.leadSource.mute = muteLeadState;

            
            playerhandlerlist[currentActivePlayer].muteButtonDrums.interactable = true;
            playerhandlerlist[currentActivePlayer].muteButtonBass.interactable = true;
            playerhandlerlist[currentActivePlayer].muteButtonLead.interactable = true;
            playerhandlerlist[currentActivePlayer].muteButtonOther.interactable = true;
        }
    }
    
    public void SetTimeTrackSlider(float percent)
    {
        playerhandlerlist[currentActivePlayer].trackTimeSlider.value = percent;
        
    }

    public float GetTimeTrackSliderValue ()
    {
        return playerhandlerlist[currentActivePlayer].trackTimeSlider.value;
    }

    void SwitchPlayButton (bool on)
    {
        playerhandlerlist[currentActivePlayer].playButtonImage.sprite = on ? playerhandlerlist[currentActivePlayer].playOnSprite : playerhandlerlist[currentActivePlayer].playOffSprite;
    }

    void SwitchStopButton (bool on)
    {
        playerhandlerlist[currentActivePlayer].stopButtonImage.sprite = on ? playerhandlerlist[currentActivePlayer].stopOnSprite : playerhandlerlist[currentActivePlayer].stopOffSprite;
    }

    void SwitchPauseButton (bool on)
    {
        playerhandlerlist[currentActivePlayer].pauseButtonImage.sprite = on ? playerhandlerlist[currentActivePlayer].pauseOnSprite : playerhandlerlist[currentActivePlayer].pauseOffSprite;
    }

    public void SetStartLoopText(string time)
    {
        playerhandlerlist[currentActivePlayer].startLoopTimeText.text = time;
    }

    public void SetEndLoopText(string time)
    {
        playerhandlerlist[currentActivePlayer].endLoopTimeText.text = time;
    }

    /// <summary>
    /// The vocal fill goes white rather than offColor when off, unlike the other fills.
    /// </summary>
    void ChangeFillColors (bool on)
    {
        foreach ( var fills in sliderFills)
        {
            fills.color = on ? onColor : offColor;
        }
        vocalFillImage.color = on ? onColor : Color.white;
    }

    /// <summary>
    /// Fills both the info bar and the BL bar with the same values, adding the "Tuning: ", "Capo: "
    /// and "Chords:" labels; the chords sprite also goes to the big lyrics window.
    /// </summary>
    public void SetSongInfos(string _songName, string _artistName, string _tuning, string _capo, string _chords, Sprite _artistImage, Sprite _chordsImage)
    {

        playerhandlerlist[currentActivePlayer].bottomCurrentSong.text = _songName;
        playerhandlerlist[currentActivePlayer].artistText.text = _artistName;
        playerhandlerlist[currentActivePlayer].songText.text = _songName;
        playerhandlerlist[currentActivePlayer].tuningText.text = "Tuning: " + _tuning;
        playerhandlerlist[currentActivePlayer].capoText.text = "Capo: " + _capo;
        playerhandlerlist[currentActivePlayer].chordsText.text = "Chords:\n" + _chords;
        playerhandlerlist[currentActivePlayer].backgroundArtistImage.sprite = _artistImage;
        playerhandlerlist[currentActivePlayer].chordsImage.sprite = _chordsImage;
        playerhandlerlist[currentActivePlayer].bigChordsImage.sprite = _chordsImage;

        playerhandlerlist[currentActivePlayer].blArtistText.text = _artistName;
        playerhandlerlist[currentActivePlayer].blSongText.text = _songName;
        playerhandlerlist[currentActivePlayer].blTuningText.text = "Tuning: " + _tuning;
        playerhandlerlist[currentActivePlayer].blCapoText.text = "Capo: " + _capo;
        playerhandlerlist[currentActivePlayer].blChordsText.text = "Chords:\n" + _chords;
        playerhandlerlist[currentActivePlayer].blBackgroundArtistImage.sprite = _artistImage;
    }

    /// <summary>
    /// Destroy only takes effect at the end of the frame, but both lists are cleared at once, so
    /// AudioPlayer stops holding the removed rows straight away.
    /// </summary>
    public void DeletePlayListItems ()
    {
        for (int i=0; i < holderList.Count; i++)
        {
            Destroy(holderList[i]);
        }
        holderList.Clear();
        AudioPlayer.instance.trackHolderList.Clear();
    }

    /// <summary>
    /// Changes currentActivePlayer as a side effect, so every later per-player call targets
    /// playerId's widgets.
    /// </summary>
    public void CreatePlayList(string artist, string title,int id, int playerId, Sprite artistSprite)
    {
        currentActivePlayer = playerId;
        // With worldPositionStays false, the prefab keeps its local layout under the grid.
        GameObject trackObject = Instantiate(trackPrefab, playerhandlerlist[currentActivePlayer].playerGrid, false);
        TrackHolder holder = trackObject.GetComponent<TrackHolder>();

        // The holder is registered with AudioPlayer before UpdateTrackHolder runs, so when the id
        // 0 row selects itself through ChooseSelectedTrack, it is already in AudioPlayer's list.
        AudioPlayer.instance.trackHolderList.Add(holder);
        holderList.Add(trackObject);
        holder.UpdateTrackHolder(artist, title, id, artistSprite);
        // Loop time labels start hidden for a fresh playlist; SwitchLoopSlider shows them again.
        playerhandlerlist[currentActivePlayer].endLoopTimeText.gameObject.SetActive(false);
        playerhandlerlist[currentActivePlayer].startLoopTimeText.gameObject.SetActive(false);
    }

    public bool GetLoopSliderState ()
    {
        return loopSliderOn;
    }

    /// <summary>
    /// Toggles editing of the loop range, not looping itself, which ActivateLooping controls.
    /// </summary>
    public void SwitchLoopSlider() 
    {
        loopSliderOn = !loopSliderOn;
        if (!loopSliderOn)
        {
            // Turning editing off resets the range to its ends, with end at 1 and start at 0,
            // before AudioPlayer's start and end loop-time setters run.
            playerhandlerlist[currentActivePlayer].endLoopTimeSlider.value = 1;
            playerhandlerlist[currentActivePlayer].startLoopTimeSlider.value = 0;
            AudioPlayer.instance.SetStartLoopTime();
            AudioPlayer.instance.SetEndLoopTime();

            playerhandlerlist[currentActivePlayer].endLoopTimeText.gameObject.SetActive(false);
            playerhandlerlist[currentActivePlayer].startLoopTimeText.gameObject.SetActive(false);
            playerhandlerlist[currentActivePlayer].loopFill.SetActive(loopSliderOn);
        }
        else
        {
            playerhandlerlist[currentActivePlayer].endLoopTimeText.gameObject.SetActive(true);
            playerhandlerlist[currentActivePlayer].startLoopTimeText.gameObject.SetActive(true);
            playerhandlerlist[currentActivePlayer].loopFill.SetActive(loopSliderOn);
        }
        // Sprites and slider interactivity follow the new flag in both branches.
        playerhandlerlist[currentActivePlayer].loopStateImage.sprite = loopSliderOn ? playerhandlerlist[currentActivePlayer].loopStateOnSprite : playerhandlerlist[currentActivePlayer].loopStateOffSprite;
        playerhandlerlist[currentActivePlayer].endLoopHandleImage.sprite = loopSliderOn ? playerhandlerlist[currentActivePlayer].endLoopHandleOnSprite : playerhandlerlist[currentActivePlayer].endLoopHandleOffSprite;
        playerhandlerlist[currentActivePlayer].startLoopHandleImage.sprite = loopSliderOn ? playerhandlerlist[currentActivePlayer].startloopHandleOnSprite : playerhandlerlist[currentActivePlayer].startloopHandleOffSprite;

        playerhandlerlist[currentActivePlayer].endLoopTimeSlider.interactable = loopSliderOn;
        playerhandlerlist[currentActivePlayer].startLoopTimeSlider.interactable = loopSliderOn;
    }

    public float GetEndLoopTrackSliderValue()
    {
        return playerhandlerlist[currentActivePlayer].endLoopTimeSlider.value;
    }

    public float GetStartLoopTrackSliderValue()
    {
        return playerhandlerlist[currentActivePlayer].startLoopTimeSlider.value;
    }

    public void SetEndLoopTrackSlider(float percent)
    {
        playerhandlerlist[currentActivePlayer].endLoopTimeSlider.value = percent;
       
    }

    public void SetStartLoopTrackSlider(float percent)
    {
        playerhandlerlist[currentActivePlayer].startLoopTimeSlider.value = percent;
    }

    /// <summary>
    /// This flag is separate from loopSliderOn, so segment looping can stay on while the range
    /// sliders are locked.
    /// </summary>
    public void ActivateLooping()
    {
        loopingActive = !loopingActive;
        playerhandlerlist[currentActivePlayer].loopActivateImage.sprite = loopingActive ? playerhandlerlist[currentActivePlayer].loopActiveOnSprite : playerhandlerlist[currentActivePlayer].loopActiveOffSprite;
        AudioPlayer.instance.ActivateSegmentLooping(loopingActive);
    }

    /// <summary>
    /// Flips the source's mute and the given image's sprite. A source named other than the five
    /// cases below still toggles, but leaves no cached state for ToggleMasterToSingle to restore.
    /// </summary>
    public void ToggleMute(AudioSource source, Image image)
    {
        source.mute = !source.mute;
        image.sprite = source.mute ? muteOnSprite : muteOffSprite;
        switch (source.name)
        {
            case "MasterSource":
                muteMasterState = source.mute;
                break;
            case "DrumSource":
               muteDrumState = source.mute;
                break;
            case "BassSource":
                muteBassState = source.mute;
                break;
            case "LeadSource":
                muteLeadState = source.mute;
                break;
            case "OtherSource":
                muteOtherState = source.mute;
                break;

        }
    }

    /// <summary>
    /// Passes the toggle's option straight to AudioPlayer; SetTimerByBeatToggle decides what each
    /// value means.
    /// </summary>
    public void SetStartsBeats(int option)
    {
        AudioPlayer.instance.SetTimerByBeatToggle(option);
            
    }

    /// <summary>
    /// Enabling also switches the eight-beat toggle on; disabling leaves whichever toggle was on as
    /// it is.
    /// </summary>
    public void ActivateBeatToggles (bool on)
    {
        playerhandlerlist[currentActivePlayer].zeroBeats.interactable = on;
        playerhandlerlist[currentActivePlayer].fourBeats.interactable = on;
        playerhandlerlist[currentActivePlayer].eightBeats.interactable = on;
        if (on)
            playerhandlerlist[currentActivePlayer].eightBeats.isOn = true;
    }


}
