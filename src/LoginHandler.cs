/*
 * Drives the login screen. It posts the entered email, password and device id to url, and treats
 * the trimmed response body as the access token, storing it in User and PlayerPrefs before loading
 * the Player scene asynchronously. LogMeOut posts that token back with a Logout request on start,
 * on quit and when Login is pressed while logged in. LoadDemo sets the guest flag and loads the
 * Player scene without a request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using SimpleJSON;
using UnityEngine.SceneManagement;

public class LoginHandler : MonoBehaviour
{
    [SerializeField]
    InputField username;
    [SerializeField]
    InputField password;
    

    [SerializeField]
    Text errorText;
    public Text buttonText;

    [SerializeField]
    Button loginButton;

    [SerializeField]
    string url;

    /// <summary>
    /// Decides whether Login signs in or signs out; it is set only by successful responses.
    /// </summary>
    private bool isLoggedIn = false;

    WWWForm form;


    [Header("Loading Circle")]
    public GameObject yoke;

    private void Start()
    {
        // Any token left from an earlier session is logged out before the user can sign in again.
        StartCoroutine(LogMeOut());
        errorText.text = "waiting...";
        yoke.SetActive(false);

        // Both fields are filled from the values saved after the last successful login.
        if(PlayerPrefs.HasKey("lastMail"))
        {
            username.text = PlayerPrefs.GetString("lastMail");
            password.text = PlayerPrefs.GetString("lastPass");
        }
                            
    }

    public void Login()
    {        
        // Cleared here so that a guest session started earlier does not carry into a real login.
        IsGuest.isGuest = false;

        errorText.text = "";

        // An empty email or password stops here without a request.
        if (username.text == "" || password.text == "")
        {
            errorText.text = "Username or password missing";
            return;
        }


        if (!isLoggedIn)
        {
            StartCoroutine(LogMeIn());
        }
        else
        {
            StartCoroutine(LogMeOut());
        }

        
    }

    IEnumerator LogMeIn()
    {
        form = new WWWForm();
        form.AddField("function", "Login");
        form.AddField("email", username.text);
        form.AddField("password", password.text);
        form.AddField("deviceId", SystemInfo.deviceUniqueIdentifier);

        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                errorText.text = (www.error);
            }
            else
            {

                // The whole response body is the token; trimming removes surrounding whitespace
                // such as a trailing newline before it is stored.
                string token = www.downloadHandler.text;

                User.token = token.Trim();
                // LogOutHandler in later scenes posts to User.serverUrl, so it depends on this
                // value being stored at login.
                User.serverUrl = url;
                PlayerPrefs.SetString("token", token.Trim());
                PlayerPrefs.SetString("lastMail", username.text);
                PlayerPrefs.SetString("lastPass", password.text);
                isLoggedIn = true;
                buttonText.text = "LogOut";

                
                    // Loading starts only after the token and credentials are saved, so the Player
                    // scene can read them from PlayerPrefs.
                    StartCoroutine(LoadSceneAsync("Player"));
                
                
            }
        }

    }


    /// <summary>
    /// Both branches show "Logged Out", but isLoggedIn and the button label are reset only when the
    /// request succeeds.
    /// </summary>
    IEnumerator LogMeOut()
    {
        form = new WWWForm();
        form.AddField("function", "Logout");
        form.AddField("deviceId", SystemInfo.deviceUniqueIdentifier);
        string accessToken = PlayerPrefs.GetString("token");
        form.AddField("accessToken", accessToken);

        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {

                errorText.text = "Logged Out";

            }
            else
            {

                errorText.text = "Logged Out";

                Debug.Log(www.downloadHandler.text);
                isLoggedIn = false;
                buttonText.text = "LogIn";
            }
        }

    }

    /// <summary>
    /// Unlike the logout request, this one sends the token held in User, not the one in
    /// PlayerPrefs; the response is logged.
    /// </summary>
    IEnumerator FetchUserData()
    {
        form = new WWWForm();
        form.AddField("function", "FetchUserMedia");

        form.AddField("deviceId", SystemInfo.deviceUniqueIdentifier);
        string accessToken = User.token;
        form.AddField("accessToken", accessToken);
        Debug.Log(SystemInfo.deviceUniqueIdentifier);

        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {

                errorText.text = (www.error);
            }
            else
            {
                var tempPlayList = JSON.Parse(www.downloadHandler.text);
              

                Debug.Log(www.downloadHandler.text);

            }
        }

    }
    public void FetchUserMedia()
    {
        StartCoroutine(FetchUserData());
    }

    private void OnApplicationQuit()
    {
        Debug.Log("trying logout");
        StartCoroutine(LogMeOut());
    }



    public void LostPassword()
    {
        Application.OpenURL("https://www.cynevel.example/my-account/lost-password/");
    }

    public void SignUp()
    {
        Application.OpenURL("https://www.cynevel.example/signup/");
    }

    /// <summary>
    /// With the guest flag set, FetchMedia skips the server request in the Player scene.
    /// </summary>
    public void LoadDemo()
    {
        IsGuest.isGuest = true;
        StartCoroutine(LoadSceneAsync("Player"));
    }

    /// <summary>
    /// The loading indicator stays on until the new scene replaces this one; isDone is checked once
    /// per frame.
    /// </summary>
    IEnumerator LoadSceneAsync(string sceneToLoad)
    {
        yoke.SetActive(true);

        AsyncOperation async = SceneManager.LoadSceneAsync(sceneToLoad);

        while (!async.isDone)
        {
            yield return null;
        }
    }

}
