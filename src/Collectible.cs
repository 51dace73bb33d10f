using UnityEngine;

/// <summary>
/// A pickup on the road (coin) or a zombie: WheelDrive_HN pays its coins and, for a coin, boosts
/// the car's speed by speedBoost (0.1 gives +10%).
/// </summary>
public class Collectible : MonoBehaviour
{
    public int coins;
    public float speedBoost;
    public bool isZombie;
}
