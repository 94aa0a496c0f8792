/*
 * Forces the screen into portrait or right-hand landscape orientation through Unity's Screen API.
 */
using UnityEngine;

public class OrientationSwitch : MonoBehaviour
{
    public void SwitchToPortrait()
    {
        Screen.orientation = ScreenOrientation.Portrait;
    }
    
    public void SwitchToLandscape()
    {
        Screen.orientation = ScreenOrientation.LandscapeRight;
    }
}
