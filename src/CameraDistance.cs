using UnityEngine;

public class CameraDistance : MonoBehaviour
{
    public Collider collider;
    float camDistance;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        OrthographicApproach();
    }

    void DistanceUpdate()
    {
        var boundsSize = collider.bounds.max - collider.bounds.min;
        var objectSize = Mathf.Max(boundsSize.x, boundsSize.y, boundsSize.z);
        var cameraView = 2.0f * Mathf.Tan(0.5f * Mathf.Deg2Rad * Camera.main.fieldOfView); // Visible height 1 meter in front
        var distance = camDistance * objectSize / cameraView; // Combined wanted distance from the object
        distance += 0.5f * objectSize + collider.bounds.size.z / 2f; // Estimated offset from the center to the outside of the object
        Camera.main.transform.position = collider.bounds.center - distance * Camera.main.transform.forward;
    }

    void OrthographicApproach()
    {
        var objectWidth = collider.bounds.size.x;
        var objectHeight = collider.bounds.size.y;
        Camera.main.transform.position = new Vector3(collider.bounds.center.x, collider.bounds.center.y, -10f);
        Camera.main.orthographicSize = (objectWidth > (objectHeight * Camera.main.aspect))
        ? objectWidth / Camera.main.pixelWidth * Camera.main.pixelHeight / 2
        : objectHeight / 2;

    }
}
