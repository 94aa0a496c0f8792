/*
 * Builds the track list for the media browser. For a logged-in user it posts the saved token to
 * url, turns each JSON entry into a MyMedia with parsed timestamps and verses, downloads artist
 * images one at a time, and creates a UI holder per track in the matching grids. Guests skip the
 * request and show whatever myMediaList already holds. The static instance lets MediaHolder look
 * tracks up by songId and pass them to AudioPlayer for download. The file also defines the MyMedia
 * and Verse records and a JsonUtility array wrapper.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using System;
using System.Globalization;

public class FetchMedia : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it can be read from Start onward; a second FetchMedia in the scene would
    /// replace it.
    /// </summary>
    public static FetchMedia instance;
    public string url;
    WWWForm form;

    public GameObject mixHolderPrefab;
    public GameObject myMediaHolderPrefab;
    public Transform myMediaGrid;
    public Transform myMixGrid;
    public Transform myRythmGrid;

    public List<MyMedia> myMediaList = new List<MyMedia>();

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // Guests get no server request; holders are built only from entries already in
        // myMediaList.
        if (IsGuest.isGuest)
        {
            StartCoroutine(FillMediaList());
            return;
        }
        FetchUserMedia();
    }

    /// <summary>
    /// The POST carries the function name, device id and the token LoginHandler saved; on a network
    /// or HTTP error the list is left as it was.
    /// </summary>
    IEnumerator FetchUserData()
    {
        form = new WWWForm();
        form.AddField("function", "FetchUserMedia");
        form.AddField("deviceId", SystemInfo.deviceUniqueIdentifier);
        string accessToken = PlayerPrefs.GetString("token");
        form.AddField("accessToken", accessToken);

        int tempSongId = 0;

        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                var mediaData = JSON.Parse(www.downloadHandler.text);

                for (int i = 0; i < mediaData.Count; i++)
                {
                    var entry = mediaData[i];
                    var verseHandling = entry["VerseHandling"];

                    MyMedia media = new MyMedia();
                    // Ids are assigned in response order starting at 1, so three entries get 1, 2
                    // and 3; they are always positive, which MediaHolder relies on to take the
                    // download path.
                    tempSongId++;
                    media.songId = tempSongId;
                    media.productId = entry;
                    media.beats0 = TimeStampConverter(entry["Beats2"]);
                    media.beats4 = TimeStampConverter(entry["Beats4"]);
                    media.beats8 = TimeStampConverter(entry["Beats8"]);

                    media.rythmUrl = entry["Rythm"];
                    media.mixMasterUrl = entry["MixMaster"];
                    media.drumUrl = entry["Drum"];
                    media.bassUrl = entry["Bass"];
                    media.leadUrl = entry["Lead"];
                    media.otherUrl = entry["Other"];
                    media.vocalUrl = entry["Vocal"];
                    media.clickUrl = entry["Click"];

                    // A flag is true only when the field's text contains "yes"; any other text
                    // gives false.
                    media.hasLyrics = entry["HasLyrics"].ToString().Contains("yes");
                    media.isMixTrack = entry["isMixTrack"].ToString().Contains("yes");
                    media.hasLeadIn = entry["HasLeadIn"].ToString().Contains("yes");
                    media.hasChords = entry["Haschords"].ToString().Contains("yes");

                    media.lyrics = entry["Lyrics"];
                    media.bbm = entry["BBM"];
                    media.tuning = entry["Tuning"];
                    media.capo = entry["Capo"];
                    media.artistImageUrl = entry["ArtistImage"];
                    media.artistName = entry["ArtistName"];
                    media.genre = entry["Genery"];
                    media.trackName = entry["TrackName"];

                    // The intro is kept both in these fields and as the first Verse, so
                    // versesList[0] is always the intro.
                    media.introStart = TimeStampConverter(verseHandling["IntroStart"]);
                    media.introEnd = TimeStampConverter(verseHandling["IntroEnd"]);

                    Verse intro = new Verse();
                    intro.verseStart = TimeStampConverter(verseHandling["IntroStart"]);
                    intro.verseEnd = TimeStampConverter(verseHandling["IntroEnd"]);
                    intro.verseLyrics = verseHandling["IntroInfo"];
                    media.versesList.Add(intro);

                    // Assumes three intro keys plus three keys per verse: with two verses Count is
                    // 9 and (9 - 2) / 3 gives 2 by integer division.
                    int verseCount = (verseHandling.Count - 2) / 3;
                    for (int n = 1; n <= verseCount; n++)
                    {
                        Verse verse = new Verse();
                        verse.verseStart = TimeStampConverter(verseHandling["Verse" + n + "Start"]);
                        verse.verseEnd = TimeStampConverter(verseHandling["Verse" + n + "End"]);
                        verse.verseLyrics = verseHandling["Verse" + n + "Lyrics"];
                        media.versesList.Add(verse);
                    }

                    media.chordsImageUrl = entry["GuitarChordGuide"];
                    myMediaList.Add(media);
                }
            }
        }

        // Runs after both the success and the error branch, so the grids are filled from whatever
        // the list holds.
        StartCoroutine(FillMediaList());
    }

    /// <summary>
    /// Requests run one after another; an empty URL is skipped and a failed download leaves that
    /// track's artistImage unset while the loop moves on.
    /// </summary>
    IEnumerator GrabArtistImage()
    {
        foreach (MyMedia track in myMediaList)
        {
            if (track.artistImageUrl != "")
            {
                using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(track.artistImageUrl))
                {
                    yield return request.SendWebRequest();

                    if (request.isNetworkError || request.isHttpError)
                    {
                        Debug.LogError(request.error);
                        continue;
                    }

                    Texture2D texture = DownloadHandlerTexture.GetContent(request);
                    // The pivot at (0.5, 0.5) centres the sprite and the rect covers the whole
                    // texture.
                    track.artistImage = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }
            }
        }
    }

    /// <summary>
    /// Reads "minutes:seconds:fraction" into seconds, so "1:05:25" gives 5.25 + 60 = 65.25; a null
    /// input gives 0, and the text needs at least three colon-separated parts.
    /// </summary>
    float TimeStampConverter(string _time)
    {
        if (_time == null) return 0f;

        string[] parts = _time.Split(':');
        float minutes = float.Parse(parts[0]) * 60f;
        // Seconds and fraction are joined with a dot and parsed with the invariant culture, so the
        // result does not depend on the device's decimal separator.
        return float.Parse(parts[1] + "." + parts[2], CultureInfo.InvariantCulture.NumberFormat) + minutes;
    }

    public void FetchUserMedia()
    {
        StartCoroutine(FetchUserData());
    }

    /// <summary>
    /// Waits for every artist image first, so holders are created with their sprites already set.
    /// </summary>
    IEnumerator FillMediaList()
    {
        yield return StartCoroutine(GrabArtistImage());

        foreach (MyMedia media in myMediaList)
        {
            GameObject mediaHolder = Instantiate(myMediaHolderPrefab);
            mediaHolder.GetComponent<MediaHolder>().SetHolder(media.artistImage, media.artistName, media.trackName, media.isMixTrack, media.hasLyrics, media.hasLeadIn, media.hasChords, media.songId);
            mediaHolder.transform.SetParent(myMediaGrid, false);

            // Each track also gets a second holder, in the mix grid if it is a mix track and in
            // the rhythm grid otherwise; both use mixHolderPrefab.
            if (media.isMixTrack)
            {
                GameObject mixHolder = Instantiate(mixHolderPrefab);
                mixHolder.GetComponent<MediaHolder>().SetHolder(media.artistImage, media.artistName, media.trackName, media.isMixTrack, media.hasLyrics, media.hasLeadIn, media.hasChords, media.songId);
                mixHolder.transform.SetParent(myMixGrid, false);
            }

            if (!media.isMixTrack)
            {
                GameObject rythmHolder = Instantiate(mixHolderPrefab);
                rythmHolder.GetComponent<MediaHolder>().SetHolder(media.artistImage, media.artistName, media.trackName, media.isMixTrack, media.hasLyrics, media.hasLeadIn, media.hasChords, media.songId);
                rythmHolder.transform.SetParent(myRythmGrid, false);
            }
        }
    }

    public void DownloadTrackWithId(int _songId, MediaHolder holder)
    {
        // Find returns null when no track has this id, and that null is what AudioPlayer receives.
        AudioPlayer.instance.DownloadThisMedia(myMediaList.Find(i => i.songId == _songId), holder);
    }

    public MyMedia GetSongById(int _songId)
    {
        return myMediaList.Find(i => i.songId == _songId);
    }

    public void SetAddToPlaylist(int _songId, bool add)
    {
        // The id must exist in the list, because the flag is set directly on the result of Find.
        myMediaList.Find(i => i.songId == _songId).addToPlayList = add;
    }
}

/// <summary>
/// One track's metadata, stem URLs and playback data; FetchUserData fills the text, URL, flag and
/// timing fields, and GrabArtistImage sets artistImage.
/// </summary>
[System.Serializable]
public class MyMedia
{
    public AudioClip fullTrack, rythmTrack, drumLine, bassLine, leadLine, otherLine, vocalsLine, clickLine;
    public List<Verse> versesList = new List<Verse>();
    public int songId;
    public string productId;
    public float beats0, beats4, beats8;
    public string artistImageUrl;
    public Sprite artistImage;
    public string artistName, genre, trackName;
    public string lyrics, bbm, tuning, capo;
    public string chords;
    public bool hasLyrics, isMixTrack, hasLeadIn, hasChords;
    public string rythmUrl, mixMasterUrl, drumUrl, bassUrl, leadUrl, otherUrl, vocalUrl, clickUrl;
    public float introStart, introEnd;
    public string chordsImageUrl;
    public Sprite chordsSprite;

    public bool addToPlayList;
  

}

[System.Serializable]
public class Verse
{
    public float verseStart, verseEnd;

    [Multiline(10)]
    public string verseLyrics;
}


/// <summary>
/// JsonUtility cannot serialize a top-level array, so arrays are wrapped in an object and the JSON
/// takes the form {"records":[...]}.
/// </summary>
public static class JsonHelper
{
    public static string ToJson<T>(T[] array)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.records = array;
        return JsonUtility.ToJson(wrapper);
    }

    public static string ToJson<T>(T[] array, bool pretty)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.records = array;
        return JsonUtility.ToJson(wrapper, pretty);
    }

    public static T[] FromJson<T>(string json)
    {
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
        return wrapper.records;
    }

    [Serializable]
    private class Wrapper<T>
    {
        public T[] records;
    }
}


public class GetUserData : MonoBehaviour
{
    

}
