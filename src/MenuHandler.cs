/*
 * UI button targets for quitting the app, returning to the login scene, or loading a scene by
 * name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuHandler : MonoBehaviour
{
    public void ExitApp()
    {
        Application.Quit();
    }

    public void BackToLogin()
    {
        SceneManager.LoadScene("LoginScene");
    }

    public void LoadAnyScene(string nameOfScene)
    {
        SceneManager.LoadScene(nameOfScene);
    }
}
