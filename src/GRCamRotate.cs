/*
 * Rotates 0.3 degrees per frame around the local up axis.
 */
using UnityEngine;

public class GRCamRotate : MonoBehaviour
{
    void Update()
    {
        transform.Rotate(Vector3.up * 0.3f);
    }
}
