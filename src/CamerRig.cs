using UnityEngine;

public class CamerRig : MonoBehaviour
{
    public GameObject marble;

    // Update is called once per frame
    void Update()
    {
        transform.position = marble.transform.position;
    }
}
