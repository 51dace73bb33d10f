using System.Collections;
using UnityEngine;

/// <summary>
/// Shows one-off particle effects: a copy of the prefab is placed in the scene and removed once its
/// ParticleSystem (on the prefab's root) has played.
/// </summary>
public class ParticleManager : MonoBehaviour
{
    public GameObject sparksHitSphereParticlePrefab;
    public GameObject starBurstParticlePrefab;
    public GameObject bloodParticle;

    public static ParticleManager ins;

    void Awake()
    {
        ins = this;
    }

    public void showParticleAtPosition(GameObject prefab, Vector3 position, Vector3 scale)
    {
        GameObject particle = Instantiate(prefab, position, Quaternion.identity);
        particle.transform.localScale = scale;
        StartCoroutine(removeWhenPlayedCoroutine(particle));
    }

    IEnumerator removeWhenPlayedCoroutine(GameObject particle)
    {
        ParticleSystem particleSystem = particle.GetComponent<ParticleSystem>();
        while (particleSystem.IsAlive(true))
        {
            yield return null;
        }
        Destroy(particle);
    }
}
