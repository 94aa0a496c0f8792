/*
 * One track entry in the media lists: SetHolder fills its labels, toggles and image, and its
 * button runs a small state machine. The first press asks FetchMedia and AudioPlayer to download
 * the track and adds it to the mix list. AudioPlayer reports progress through SetImageFillAmount,
 * and near completion the track enters the playlist; later presses switch it out of and back into
 * the playlist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MediaHolder : MonoBehaviour
{

    /// <summary>
    /// CanDownload is the first member, so a new holder starts in that state because the enum field
    /// defaults to it.
    /// </summary>
    enum ButtonStates
    {
        CanDownload,
        IsDownloading,
        InPlaylist, 
        NotInPlaylist
    }
    [Header("Toggles")]
    public Toggle isMixTrack;
    public Toggle hasLyrics;
    public Toggle hasLeadIn;
    public Toggle hasChords;

    [Header("Visuals")]
    public int mySongId;
    public Image downloadImage;

    public Image buttonImage;
    public Sprite loadedButtonSprite;
    public Sprite removedButtonSprite, downloadingButtonSprite;
    public GameObject knightRider;
    bool isInPlaylist, hasBeenLoaded;

    [Header("Text Elements")]
    public Text artistNameText;
    public Text trackNameText;
    public Image artistImage;
    bool hasBeenDownloaded;

    ButtonStates state;
    public void SetHolder(Sprite _artistSprite, string _artistName, string _trackName, bool _isMixtrack, bool _hasLyrics,bool _hasLeadIn, bool _hasChords, int _songId)
    {
        artistNameText.text = _artistName;
        trackNameText.text = _trackName;


        isMixTrack.isOn = _isMixtrack;
        hasLyrics.isOn = _hasLyrics;
        hasLeadIn.isOn = _hasLeadIn;
        hasChords.isOn = _hasChords;
        // Some prefabs have no artist image, so a null reference is skipped.
        if(artistImage != null)
        {
            artistImage.sprite = _artistSprite;
        }
        mySongId = _songId;
    }

    /// <summary>
    /// The track is handed to AudioPlayer for download and added to its mix list in the same call.
    /// </summary>
    void DownloadClip()
    {
        FetchMedia.instance.DownloadTrackWithId(mySongId,this);
        AudioPlayer.instance.AddMediaToMixList(FetchMedia.instance.GetSongById(mySongId));
   
    }

    public void RemoveClipFromPlayer()
    {
       AudioPlayer.instance.UnSetSongInfos();
        FetchMedia.instance.SetAddToPlaylist(mySongId, false);
    }
    public void AddClipToPlayer()
    {
        FetchMedia.instance.SetAddToPlaylist(mySongId, true);
    }

    IEnumerator GetAudioClips()
    {
       

        yield return null;
    }
    /// <summary>
    /// Any amount of 0.99 or more counts as done, so 0.995 switches to InPlaylist; each such call
    /// enters that state again and sets the playlist flag once more.
    /// </summary>
    public void SetImageFillAmount(float amount)
    {
        downloadImage.fillAmount = amount;

        if(amount>= 0.99f)
        {         
            SwitchState(ButtonStates.InPlaylist);
        }
    }

    void ChangeButtonGraphic(Sprite sp)
    {
        buttonImage.sprite = sp;
        knightRider.SetActive(false);
    }
    /// <summary>
    /// A press while IsDownloading matches no branch and does nothing.
    /// </summary>
    public void HandleButton()
    {
        if(state==ButtonStates.CanDownload)
        {
            // Tracks from FetchMedia have ids of 1 or more; any negative id skips the download and
            // is marked complete at once through SetImageFillAmount(1).
            if(mySongId>=0)
            {
                DownloadClip();
                SwitchState(ButtonStates.IsDownloading);
            }
            else
            {
                AudioPlayer.instance.AddMediaToMixList(FetchMedia.instance.GetSongById(mySongId));
                SetImageFillAmount(1);
                AudioPlayer.instance.UpdatedGuestDownloadText();
            }
            
            
            return;
        }

        else if(state == ButtonStates.InPlaylist)
        {
            SwitchState(ButtonStates.NotInPlaylist);
          
            return;
        }

        else if(state==ButtonStates.NotInPlaylist)
        {
            SwitchState(ButtonStates.InPlaylist);
           
            return;
        }
    }

    /// <summary>
    /// Entering InPlaylist or NotInPlaylist also sets the track's playlist flag in FetchMedia, and
    /// NotInPlaylist clears AudioPlayer's song info as well.
    /// </summary>
    void SwitchState(ButtonStates s)
    {
        state = s;

        switch (state)
        {
            case ButtonStates.CanDownload:
               
                break;
            case ButtonStates.IsDownloading:
                buttonImage.sprite = downloadingButtonSprite;
                knightRider.SetActive(true);
                break;
            case ButtonStates.InPlaylist:
                AddClipToPlayer();
                ChangeButtonGraphic(loadedButtonSprite);
                break;
            case ButtonStates.NotInPlaylist:
                RemoveClipFromPlayer();
                ChangeButtonGraphic(removedButtonSprite);
                break;

        }
    }
}
