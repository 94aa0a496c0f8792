/*
 * Plays this object's VideoPlayer and, when it reaches its end, shows a loading circle and loads
 * the Player scene asynchronously.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class PlayMovieVP : MonoBehaviour
{
    VideoPlayer videoPlayer;
    public GameObject loadingCircle;

    void Start()
    {
        loadingCircle.SetActive(false);
        videoPlayer = GetComponent<VideoPlayer>();
        // The handler is attached before Play so the end of the video is not missed.
        videoPlayer.loopPointReached += OnVideoEnded;
        videoPlayer.Play();
    }

    void OnVideoEnded(VideoPlayer player)
    {
        print("DING DONG - Video Ended");
        loadingCircle.SetActive(true);
        StartCoroutine(LoadSceneAsync());
    }

    IEnumerator LoadSceneAsync()
    {
        AsyncOperation async = SceneManager.LoadSceneAsync("Player");

        while (!async.isDone)
        {
            yield return null;
        }
    }
}
