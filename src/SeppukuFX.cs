/*
 * Destroys its own object once the longest of its child particle systems' start lifetimes and its
 * child audio clip's length has passed. For example, particles of 2 and 1.5 seconds with a
 * 3-second clip wait 3 seconds.
 */
using System.Collections;
using UnityEngine;

public class SeppukuFX : MonoBehaviour
{
    void Start()
    {
        float delay = 0.0f;

        var particleSystems = GetComponentsInChildren<ParticleSystem>();
        foreach (var p in particleSystems) 
        {
            float life = p.main.startLifetime.constant;
            if (life > delay)
            {
                delay = life;
            }
        }

        // A child AudioSource with a clip is required; only the first one found is measured.
        AudioSource audio = GetComponentInChildren<AudioSource>();
        float audioLength = audio.clip.length;

        if(audioLength > delay)
        {
            delay = audioLength;
        }

        StartCoroutine(KYS(delay));
    }

    IEnumerator KYS(float delay)
    {
        yield return new WaitForSeconds(delay);
        Destroy(gameObject);
    }
}
