using UnityEngine;

/// <summary>
/// The garage camera. Its parent is the pivot it turns around the car with: the GRCamRotate on
/// the parent is the auto-rotation.
/// </summary>
public class GarageCamera : MonoBehaviour
{
    public static GarageCamera ins;

    void Awake()
    {
        ins = this;
    }

    public void setCameraPosition(Transform t)
    {
        transform.position = t.position;
        transform.rotation = t.rotation;
    }

    public void setCameraFov(float fov)
    {
        GetComponent<Camera>().fieldOfView = fov;
    }

    public void toggleAutoRotate()
    {
        GRCamRotate camRotate = transform.parent.GetComponent<GRCamRotate>();
        camRotate.enabled = !camRotate.enabled;
    }

    public void stopAutoRotate()
    {
        transform.parent.GetComponent<GRCamRotate>().enabled = false;
    }
}
