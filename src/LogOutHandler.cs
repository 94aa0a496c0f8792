/*
 * Sends a Logout request with the device id and saved token to User.serverUrl, the address
 * LoginHandler stores after a successful login. LogOut and LogOutAndGoBackToLogin wait for the
 * request to finish before quitting or loading the login scene, and the result is only logged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;


public class LogOutHandler : MonoBehaviour
{
    WWWForm form;
    IEnumerator LogMeOut()
    {
        form = new WWWForm();
        form.AddField("function", "Logout");
        form.AddField("deviceId", SystemInfo.deviceUniqueIdentifier);
        string accessToken = PlayerPrefs.GetString("token");
        form.AddField("accessToken", accessToken);

        using (UnityWebRequest www = UnityWebRequest.Post(User.serverUrl, form))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {

                Debug.Log(www.error);

            }
            else
            {               
                Debug.Log(www.downloadHandler.text);
            }
        }

    }

    private void OnApplicationQuit()
    {
        Debug.Log("trying logout");
        // This request is started as the application quits and is not waited on.
        StartCoroutine(LogMeOut());
    }


    public void LogOut()
    {
        StartCoroutine(WaitBeforeQuit());
    }
    IEnumerator WaitBeforeQuit()
    {
        // Yielding on the nested coroutine holds Application.Quit until the request has returned
        // or failed.
        yield return StartCoroutine(LogMeOut());
        Application.Quit();
    }


    public void LogOutAndGoBackToLogin()
    {
        StartCoroutine(WaitBeforeGoToLogin());
    }
    IEnumerator WaitBeforeGoToLogin()
    {
        // The scene loads only after the request ends, whether it succeeded or failed.
        yield return StartCoroutine(LogMeOut());
        SceneManager.LoadScene("LoginScene");
    }
}
