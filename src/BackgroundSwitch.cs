/*
 * Keeps the chosen background index in PlayerPrefs under "background" and turns it into a sprite
 * from the PlayerBackgrounds resources folder. SetCorrectBackground saves an id and raises
 * OnValueChanged, and listeners then call LoadCorrectBackground, which rereads the saved value
 * before choosing a sprite.
 */
using UnityEngine;

public class BackgroundSwitch
{
    public delegate void OnBackgroundChanged();
    public static OnBackgroundChanged OnValueChanged;

    private static string path = "PlayerBackgrounds";
    public static int selectedBackground;

    public static Sprite LoadCorrectBackground()
    {
        // Without a saved key the static field keeps its current value, which starts at 0 and so
        // reaches the default case.
        if (PlayerPrefs.HasKey("background")) selectedBackground = PlayerPrefs.GetInt("background");
        switch(selectedBackground)
        {
            case 1:
                return Resources.Load<Sprite>(path + "/B1");

            case 2:
                return Resources.Load<Sprite>(path + "/B2");

            case 3:
                return Resources.Load<Sprite>(path + "/B3");
            case 4:
                return Resources.Load<Sprite>(path+"/B4");

            case 5:
                return Resources.Load<Sprite>(path + "/B5");

            case 6:
                return Resources.Load<Sprite>(path + "/B6");
            
            case 7:
                return Resources.Load<Sprite>(path + "/B7");
            
            case 8:
                return Resources.Load<Sprite>(path + "/B8");
            
            case 9:
                return Resources.Load<Sprite>(path + "/B9");

            // Any id outside 1 to 9, such as 0 or 12, loads B1.
            default:
                return Resources.Load<Sprite>(path + "/B1");
        }
    }

    public static void SetCorrectBackground(int id)
    {
        PlayerPrefs.SetInt("background", id);
        // The id is saved before the event fires, so listeners that reload read the new value;
        // with no subscribers the null-conditional call does nothing.
        OnValueChanged?.Invoke();
    }
}
