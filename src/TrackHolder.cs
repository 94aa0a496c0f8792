/*
 * Represents one playlist row: it shows the artist, title and image for a track and keeps its list
 * index. Play, stop and selection are forwarded to AudioPlayer.instance, while the row switches
 * its play and stop buttons and text colour to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrackHolder : MonoBehaviour
{

    bool hasBeenDownloaded, selected;

    public Text artistName, titleName;
    public GameObject playButton, stopButton;
    public Image loaderImage, artistImage;
    int songListId;
    
    public void PlayButton()
    {
        AudioPlayer.instance.PlaySpecificTile(songListId);
        stopButton.SetActive(true);
        playButton.SetActive(false);
    }

    public void StopButton()
    {
        AudioPlayer.instance.StopCurrentTrack();
        playButton.SetActive(true);
        stopButton.SetActive(false);
    }

    /// <summary>
    /// Resets the loader fill to empty, then asks AudioPlayer to play this row's index, the same
    /// call the play button makes.
    /// </summary>
    public void DownloadSong()
    {
        loaderImage.fillAmount = 0;
        AudioPlayer.instance.PlaySpecificTile(songListId);
    }

    public void UpdateTrackHolder(string artist, string title, int id, Sprite artistSprite)
    {
        artistName.text = artist;
        titleName.text = title;
        artistImage.sprite = artistSprite;
        songListId = id;

        // The row with index 0 selects itself as soon as it is filled in, so a new playlist starts
        // with its first track chosen.
        if ( id ==0)
        {
            SelectThisSong();
        }
    }

    public void DeselectThisSong()
    {
        selected = false;
        artistName.color = Color.white;
        titleName.color = Color.white;

        playButton.SetActive(false);
        stopButton.SetActive(false);
    }

    /// <summary>
    /// Unlike SelectThisSong, this only changes the look and hides the stop button; it does not
    /// notify AudioPlayer.
    /// </summary>
    public void HighLightSong()
    {
        selected = true;
        artistName.color = Color.cyan;
        titleName.color = Color.cyan;
        playButton.SetActive(true);
        stopButton.SetActive(false);
    }

    public void SelectThisSong()
    {
        selected = true;
        artistName.color = Color.cyan;
        titleName.color = Color.cyan;
        playButton.SetActive(true);
        AudioPlayer.instance.ChooseSelectedTrack(songListId, this);
    }
}
