/*
 * Mutes the click mixer or sets its level from a slider, writing a decibel value to the mixer's
 * "ClickVolume" parameter; the button handler instead passes its own AudioSource and image to
 * UiHandler.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class MuteButton : MonoBehaviour
{
    public Image buttonImage;
    public AudioSource source;
    public AudioMixer clickMix;
    public Slider clickMixSlider;
    
    bool isMuted = true;
    int sliderValue;

    public void ButtonClick()
    {
        UiHandler.instance.ToggleMute(source, buttonImage);
		
    }

    public void SetClickMixVol()
    {
        // isMuted starts true, so the first toggle unmutes.
        isMuted = !isMuted;
        float volume = !isMuted ? -sliderValue : -80;
        clickMix.SetFloat("ClickVolume", volume);

    }

    public void UpdateClickMixLevel()
    {
        // A slider value of 0.25 becomes 20 after truncation, giving -20 while unmuted; while
        // muted the level is still recorded, but -80 is written.
        sliderValue = (int)(clickMixSlider.value * 80);
        float volume = !isMuted ? -sliderValue : -80;
        clickMix.SetFloat("ClickVolume", volume);
    }
}
