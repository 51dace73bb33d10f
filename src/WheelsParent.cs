/*
 * Component with no behaviour; its Start method is empty.
 */
using UnityEngine;

public class WheelsParent : MonoBehaviour
{
    void Start()
    {
    }
}
