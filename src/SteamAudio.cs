/*
 * Plays a three-part sound on one AudioSource: a start clip once, a looping middle clip, then a
 * stop clip. While the first two parts play, pitch is mapped from steamValue through a curve every
 * frame. StartAudio restarts the sequence; StopAudio only raises a flag that the running coroutine
 * reads.
 */
using System.Collections;
using UnityEngine;

public class SteamAudio : MonoBehaviour
{
    [SerializeField] private AudioSource _audioSource;

    [SerializeField] private AudioClip _startAudio;
    [SerializeField] private AudioClip _continualAudio;
    [SerializeField] private AudioClip _stopAudio;

    [SerializeField] private AnimationCurve _steamToPitch;

    public float steamValue;

    private Coroutine _audioRoutine;
    private bool _shouldStopAudio;

    public void StopAudio()
    {
        _shouldStopAudio = true;
    }

    public void StartAudio()
    {
        if (_audioRoutine != null)
        {
            // Stopping the previous routine keeps a single coroutine driving the source.
            StopCoroutine(_audioRoutine);
        }

        _shouldStopAudio = false;
        _audioRoutine = StartCoroutine(PlayAudioRoutine());
    }

    private IEnumerator PlayAudioRoutine()
    {
        _audioSource.pitch = _steamToPitch.Evaluate(steamValue);
        _audioSource.loop = false;
        _audioSource.clip = _startAudio;
        _audioSource.Play();

        while (_audioSource.isPlaying)
        {
            // A stop during the start clip breaks out here; the middle clip is then replaced by
            // the stop clip in the same frame, because the loop below exits at once.
            if (_shouldStopAudio)
                break;

            _audioSource.pitch = _steamToPitch.Evaluate(steamValue);
            yield return null;
        }

        _audioSource.loop = true;
        _audioSource.clip = _continualAudio;
        _audioSource.Play();

        while (!_shouldStopAudio)
        {
            _audioSource.pitch = _steamToPitch.Evaluate(steamValue);
            yield return null;
        }

        // Pitch no longer follows steamValue while the stop clip plays.
        _audioSource.loop = false;
        _audioSource.clip = _stopAudio;
        _audioSource.Play();
    }

    public bool IsPlaying() 
    {
        return _audioSource.isPlaying;
    }
}
