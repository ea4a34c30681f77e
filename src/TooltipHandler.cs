/*
 * Hides every CanvasGroup under this object, waits _initialDelay, then shows them one at a time
 * without end. Each one fades in over 0.5 seconds, holds for _tipDuration, fades out over 0.4
 * seconds and pauses for _delayBetween, then the next one starts, wrapping to the first after the
 * last.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TooltipHandler : MonoBehaviour
{
    [SerializeField] private float _tipDuration = 6.0f;
    [SerializeField] private float _initialDelay = 5.0f;
    [SerializeField] private float _delayBetween = 1.0f;

    [SerializeField] private List<CanvasGroup> _toolTips = new();
    private int current = 0;

    void Start()
    {
        // Replaces the serialized list, and includes a CanvasGroup on this object itself if there
        // is one.
        _toolTips = GetComponentsInChildren<CanvasGroup>().ToList();
        for(int i = 0; i < _toolTips.Count; i++)
        {
            _toolTips[i].alpha = 0.0f;
        }

        StartCoroutine(StartDelayed());
    }

    private IEnumerator StartDelayed()
    {
        yield return new WaitForSeconds(_initialDelay);
        StartCoroutine(ShowTooltip(current));
    }

    IEnumerator ShowTooltip(int num)
    {
        // Modulo wraps the index, e.g. with three tips 3 becomes 0; at least one tip is needed
        // because the count is the divisor.
        current = num % _toolTips.Count;
        yield return StartCoroutine(FadeCanvasGroup(_toolTips[current], 1.0f, 0.5f));
        yield return new WaitForSeconds(_tipDuration);
        yield return StartCoroutine(FadeCanvasGroup(_toolTips[current], 0.0f, 0.4f));
        yield return new WaitForSeconds(_delayBetween);
        // Each cycle starts the next one and ends, so coroutines don't pile up.
        StartCoroutine(ShowTooltip(current + 1));
    }

    IEnumerator FadeCanvasGroup(CanvasGroup group, float targetAlpha, float duration)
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
        // Visible tips become interactive; hidden ones stop blocking raycasts.
        group.interactable = targetAlpha > 0.9f;
        group.blocksRaycasts = targetAlpha > 0.9f;
    }
}
