using UnityEngine;

/// <summary>
/// A zombie on the road; once dead it pays no more coins when hit.
/// </summary>
public class ZombieController : MonoBehaviour
{
    [HideInInspector]
    public bool bDead;

    public void die()
    {
        bDead = true;
    }
}
