/*
 * Keeps an Image's sprite matched to the saved background. It subscribes while enabled, applies
 * the current choice at once, and unsubscribes on disable so a disabled object gets no calls.
 */
using UnityEngine;

using UnityEngine.UI;

public class LoadBackground : MonoBehaviour
{
    Image myImage;

    private void OnEnable()
    {
        myImage = GetComponent<Image>();
        BackgroundSwitch.OnValueChanged += HandleOnBackgroundChanged;
        HandleOnBackgroundChanged();
    }

    private void OnDisable()
    {
        BackgroundSwitch.OnValueChanged -= HandleOnBackgroundChanged;
    }
    private void HandleOnBackgroundChanged()
    {
        myImage.sprite = BackgroundSwitch.LoadCorrectBackground();
    }

}
