/*
 * Button targets that open one of three configurable web pages in the system browser, or return to
 * the login scene. The fields are serialized, so values set in a scene override these defaults.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LinkHandler : MonoBehaviour
{
    public string newsUrl = "https://www.cynevel.example/";
    public string storeUrl = "https://www.cynevel.example/";
    public string url = "https://www.cynevel.example/";

    public void OpenNewsURL()
    {
        Application.OpenURL(newsUrl);
    }

    public void OpenStoreURL()
    {
        Application.OpenURL(storeUrl);
    }

    public void OpenURL()
    {
        Application.OpenURL(url);
    }

    public void LoadLogin()
    {
        SceneManager.LoadScene("LoginScene");
    }
}
