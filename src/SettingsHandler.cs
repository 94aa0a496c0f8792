/*
 * Button targets that open the store page or the terms page in the system browser.
 */
using UnityEngine;

public class SettingsHandler : MonoBehaviour
{
    public void GoToStore()
    {
        Application.OpenURL("https://cynevel.example/");
    }

    public void GoToTerms()
    {
        Application.OpenURL("https://cynevel.example/terms/");
    }
}
