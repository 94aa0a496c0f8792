/*
 * Button target that passes a background id to BackgroundSwitch, which saves it and notifies
 * listeners.
 */
using UnityEngine;

using UnityEngine.UI;

public class SetBackground : MonoBehaviour
{
    public void SetBG(int id)
    {
        BackgroundSwitch.SetCorrectBackground(id);
    }
}
