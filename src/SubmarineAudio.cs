/*
 * Plays the same three-part engine sound as the steam version, but pitch follows the player
 * controller's speed, which is distance moved per physics step. PlayerController calls StartAudio
 * when thrust begins and StopAudio once its engine level drains.
 */
using System.Collections;
using UnityEngine;

public class SubmarineAudio : MonoBehaviour
{
    [SerializeField] private AudioSource _audioSource;
    [SerializeField] private PlayerController _playerController;

    [SerializeField] private AudioClip _startAudio;
    [SerializeField] private AudioClip _continualAudio;
    [SerializeField] private AudioClip _stopAudio;

    [SerializeField] private AnimationCurve _speedToPitch;

    private Coroutine _audioRoutine;
    private bool _shouldStopAudio;

    void Start()
    {
        // Overwrites the serialized reference with whichever PlayerController is found first in
        // the scene.
        _playerController = FindAnyObjectByType<PlayerController>();
    }

    public void StopAudio()
    {
        _shouldStopAudio = true;
    }

    public void StartAudio()
    {
        if (_audioRoutine != null)
        {
            StopCoroutine(_audioRoutine);
        }

        // Clearing the flag after stopping the old routine means a restart during the stop clip
        // begins again from the start clip.
        _shouldStopAudio = false;
        _audioRoutine = StartCoroutine(PlayAudioRoutine());
    }

    private IEnumerator PlayAudioRoutine()
    {
        _audioSource.pitch = _speedToPitch.Evaluate(_playerController.speed);
        _audioSource.loop = false;
        _audioSource.clip = _startAudio;
        _audioSource.Play();

        while (_audioSource.isPlaying)
        {
            // A stop requested during the start clip falls straight through to the stop clip
            // within the same frame.
            if (_shouldStopAudio)
                break;

            _audioSource.pitch = _speedToPitch.Evaluate(_playerController.speed);
            yield return null;
        }

        _audioSource.loop = true;
        _audioSource.clip = _continualAudio;
        _audioSource.Play();

        while (!_shouldStopAudio)
        {
            _audioSource.pitch = _speedToPitch.Evaluate(_playerController.speed);
            yield return null;
        }

        // Pitch keeps its last value while the stop clip plays.
        _audioSource.loop = false;
        _audioSource.clip = _stopAudio;
        _audioSource.Play();
    }


    public bool IsPlaying() 
    {
        return _audioSource.isPlaying;
    }
}
