/*
 * Starts fully opaque and fades its CanvasGroup to transparent over _fadeInTime seconds as soon as
 * the object wakes.
 */
using System.Collections;
using UnityEngine;

public class ScreenFader : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private float _fadeInTime = 5;

    void Awake()
    {
        // The serialized reference is replaced by the CanvasGroup on this same object.
        _canvasGroup = GetComponent<CanvasGroup>();

        _canvasGroup.alpha = 1f;
        StartCoroutine(FadeCanvasGroup(_canvasGroup, 0f, _fadeInTime));
    }

    private IEnumerator FadeCanvasGroup(CanvasGroup group, float targetAlpha, float duration)
    {
        float startAlpha = group.alpha;
        float time = 0f;

        while (time < duration)
        {
            group.alpha = Mathf.Lerp(startAlpha, targetAlpha, time / duration);
            time += Time.deltaTime;
            yield return null;
        }

        group.alpha = targetAlpha;
        // Only a near-opaque target keeps the group interactive, so once faded out it stops
        // catching input.
        group.interactable = targetAlpha > 0.9f;
        group.blocksRaycasts = targetAlpha > 0.9f;
    }
}
