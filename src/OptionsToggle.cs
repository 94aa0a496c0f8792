/*
 * Shows one of three tab panels by setting CanvasGroup visibility and input. Each Set method takes
 * a toggle's state and turns its own group on and the other two off, or the reverse when isOn is
 * false.
 */
using UnityEngine;

public class OptionsToggle : MonoBehaviour
{
    public CanvasGroup myMediaTab, mixTab,rythmTab;
    public GameObject _mixTab, _rythmTab;

    private void Start()
    {
        // Only the GameObjects are deactivated here; the tab methods change the CanvasGroups and
        // never reactivate these objects.
        _mixTab.SetActive(false);
        _rythmTab.SetActive(false);
    }
    public void SetMyMediaTab(bool isOn)
    {
        SetTab(myMediaTab, isOn);
        SetTab(mixTab, !isOn);
        SetTab(rythmTab, !isOn);
    }

    public void SetMyMixTab(bool isOn)
    {
        SetTab(myMediaTab, !isOn);
        SetTab(mixTab, isOn);
        SetTab(rythmTab, !isOn);
    }

    public void SetMyRythmTab(bool isOn)
    {
        SetTab(myMediaTab, !isOn);
        SetTab(mixTab, !isOn);
        SetTab(rythmTab, isOn);
    }

    /// <summary>
    /// With isOn true all three groups are hidden; with false all three are shown.
    /// </summary>
    public void SetMyOtherTab(bool isOn)
    {
        SetTab(myMediaTab, !isOn);
        SetTab(mixTab, !isOn);
        SetTab(rythmTab, !isOn);
    }

    /// <summary>
    /// Alpha 0 together with disabled raycasts and interaction hides a panel without deactivating
    /// it.
    /// </summary>
    void SetTab(CanvasGroup group, bool on)
    {
        
            group.alpha = on ? 1f : 0f;
            group.blocksRaycasts = on;
            group.interactable = on;          
      
    }

}
