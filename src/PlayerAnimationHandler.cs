/*
 * Drives a character's animator and its propeller visuals. HandleAnimation plays a named state and
 * sets the walk, run and burrow flags to match it. FixedUpdate measures how far the animator's
 * object moved since the last physics step and stores that as the target speed. Update eases the
 * current speed toward that target and uses it to spin each propeller and scale its particles.
 * SetTargetSteeringAngle gives the yaw that the propellers tilt toward.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerAnimationHandler : MonoBehaviour {
    [SerializeField]
    Animator _animator;

    [SerializeField]
    string _currentAnim;

    [SerializeField]
    List<GameObject> _propellers = new List<GameObject>();

    [SerializeField]
    float _maxAngle = 45f;

    [SerializeField]
    float _propellerTargetingSpeed = 1f;

    [SerializeField]
    float _propellerSpinningSpeed = 20f;

    float _currentSpeed = 1f;

    float _targetSpeed = 1f;

    Quaternion _targetPropellerDirection = Quaternion.identity;

    [Space]
    [SerializeField]
    List<ParticleSystem> _propellerParticles;
    [SerializeField]
    AnimationCurve _speedToParticleEmission;

    Vector3 _previousPosition;
    float _speed;
    float _currentPropellerRotation;

    void Start() {
        // Replaces any inspector-assigned list with the particle systems found under each
        // propeller.
        _propellerParticles = new();
        foreach (var item in _propellers) {
            _propellerParticles.AddRange(item.GetComponentsInChildren<ParticleSystem>());
        }
        _previousPosition = _animator.gameObject.transform.position;
    }

    public void HandleAnimation(string s) {
        _currentAnim = s;
        _animator.Play(s);
        _animator.SetBool("isWalking", s == "Walk");
        _animator.SetBool("isRunning", s == "Run");
        _animator.SetBool("isBurrowed", s == "Burrow");
    }

    private void FixedUpdate() {
        var delta = (_animator.gameObject.transform.position - _previousPosition);
        // The value is distance per fixed step, not per second, and it is negative when moving
        // against the object's forward axis.
        var deltaSpeed = delta.magnitude * Mathf.Sign(Vector3.Dot(delta, _animator.gameObject.transform.forward));
        _previousPosition = _animator.gameObject.transform.position;

        SetTargetSpeed(deltaSpeed);
    }

    void Update() {
        _currentSpeed = Mathf.MoveTowards(_currentSpeed, _targetSpeed, Time.deltaTime * _propellerTargetingSpeed);
        // For example, a current speed of 0.1 with a spinning speed of 20 gives 0.1 × 360 × 20 =
        // 720 degrees per second.
        _currentPropellerRotation += Time.deltaTime * _currentSpeed * 360f * _propellerSpinningSpeed;
        foreach (var item in _propellers) {
            // The step is in degrees, so a targeting speed of 1 turns one degree per second.
            var rotation = Quaternion.RotateTowards(item.transform.localRotation, _targetPropellerDirection, Time.deltaTime * _propellerTargetingSpeed);
            var euler = rotation.eulerAngles;
            // Keeps the eased x and y tilt but overwrites z with the accumulated spin angle.
            rotation = Quaternion.Euler(new(euler.x, euler.y, _currentPropellerRotation));
            item.transform.localRotation = rotation;
        }
        foreach (var item in _propellerParticles) {
            var emission = item.emission;
            emission.rateOverDistanceMultiplier = _speedToParticleEmission.Evaluate(_currentSpeed);
            var main = item.main;
            main.startSpeedMultiplier = _currentSpeed * 10f;
        }
    }

    void SetTargetSpeed(float speed) {
        _targetSpeed = speed;
    }

    public void SetTargetSteeringAngle(float angle) {
        // An angle of 60 with a maximum of 45 becomes 45.
        angle = Mathf.Clamp(angle, -_maxAngle, _maxAngle);

        _targetPropellerDirection = Quaternion.identity * Quaternion.Euler(Vector3.up * angle);
    }
}
