/*
 * Component whose OnEnable and SetMeUp methods have empty bodies, so it has no effect at runtime.
 */
using UnityEngine;

public class SetPlayerButtons : MonoBehaviour
{
    void OnEnable()
    {
    }

    private void SetMeUp()
    {
    }
}
