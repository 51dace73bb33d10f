using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small scale animations for UI objects, run as coroutines on this object.
/// </summary>
public class AnimationManager : MonoBehaviour
{
    private float scaleUpDuration = 0.25f;

    // Each animated transform's scale when first animated, so an animation started while another
    // is running on it still ends at the full scale.
    private Dictionary<Transform, Vector3> fullScales = new Dictionary<Transform, Vector3>();

    public static AnimationManager ins;

    void Awake()
    {
        ins = this;
    }

    public void scaleUpAnimation(Transform t)
    {
        StartCoroutine(scaleUpCoroutine(t, getFullScale(t)));
    }

    public void attentionAnimationLooped(Transform t)
    {
        StartCoroutine(attentionCoroutine(t, getFullScale(t)));
    }

    private Vector3 getFullScale(Transform t)
    {
        if (!fullScales.ContainsKey(t))
        {
            fullScales[t] = t.localScale;
        }
        return fullScales[t];
    }

    /// <summary>
    /// Grows t from half its full scale to the full scale over scaleUpDuration seconds.
    /// </summary>
    IEnumerator scaleUpCoroutine(Transform t, Vector3 fullScale)
    {
        float elapsed = 0f;
        while (elapsed < scaleUpDuration)
        {
            t.localScale = fullScale * Mathf.Lerp(0.5f, 1f, elapsed / scaleUpDuration);
            yield return null;
            elapsed += Time.deltaTime;
        }
        t.localScale = fullScale;
    }

    /// <summary>
    /// Pulses t between 90% and 110% of its full scale once a second while it is shown, then puts
    /// the full scale back.
    /// </summary>
    IEnumerator attentionCoroutine(Transform t, Vector3 fullScale)
    {
        float elapsed = 0f;
        while (t.gameObject.activeInHierarchy)
        {
            t.localScale = fullScale * (1f + 0.1f * Mathf.Sin(elapsed * 2f * Mathf.PI));
            yield return null;
            elapsed += Time.deltaTime;
        }
        t.localScale = fullScale;
    }
}
