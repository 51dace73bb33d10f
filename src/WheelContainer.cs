using UnityEngine;

/// <summary>
/// Holds the rim sets as its children, in child order: each a CarPart with four WheelColliders,
/// kept inactive. Cars are given copies, never the sets themselves.
/// </summary>
public class WheelContainer : MonoBehaviour
{
    private int wheelIndex;

    public static WheelContainer ins;

    void Awake()
    {
        ins = this;
    }

    /// <summary>
    /// Gives a fresh active copy of set index, named as the set so WheelDrive_HN can tell it is
    /// already fitted, and makes index the current one; null when index is out of range.
    /// </summary>
    public Transform getWheels(int index)
    {
        if (index < 0 || index >= getWheelCount())
        {
            return null;
        }
        wheelIndex = index;

        Transform wheelSet = transform.GetChild(index);
        Transform wheels = Instantiate(wheelSet);
        wheels.name = wheelSet.name;
        wheels.gameObject.SetActive(true);
        return wheels;
    }

    public void setWheelIndex(int index)
    {
        wheelIndex = index;
    }

    public int getWheelIndex()
    {
        return wheelIndex;
    }

    public int getWheelCount()
    {
        return transform.childCount;
    }

    /// <summary>
    /// At the last set the index stays, so the copy has the fitted set's name and is discarded.
    /// </summary>
    public Transform getNextWheel()
    {
        return getWheels(Mathf.Clamp(wheelIndex + 1, 0, getWheelCount() - 1));
    }

    public Transform getPreviousWheel()
    {
        return getWheels(Mathf.Clamp(wheelIndex - 1, 0, getWheelCount() - 1));
    }
}
