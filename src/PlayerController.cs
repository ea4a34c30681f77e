/*
 * Turns input and camera direction into rigidbody physics. Each frame it applies torque to turn
 * the body toward the camera's orientation, pushes it along the camera's forward and right axes
 * while underwater, and sends the steering angle to the animation handler. FixedUpdate records
 * movement per physics step into speed and signedSpeed. An engine level rises while thrusting and
 * drains otherwise, starting the submarine audio when it first rises and stopping it once empty.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerController : MonoBehaviour
{
	[Header("Movement")]
	[SerializeField] private InputAction _forward;
	[SerializeField] private InputAction _left;
	[SerializeField] private InputAction _right;
	[SerializeField] private InputAction _back;
	/// <summary>
	/// Velocity change per second of thrust; with 100 at 60 frames per second, each frame adds
	/// about 1.67 units per second.
	/// </summary>
	[SerializeField] private float _strength = 100f;
	[SerializeField] private float _playerRotationSpeed = 1f;
	/// <summary>
	/// Multiplier on steering torque whenever underwater is false.
	/// </summary>
	[SerializeField] private float _airControl = 0.05f;

	[Space]
    [Header("References")]
	[SerializeField] private Camera _camera;
    [SerializeField] public Rigidbody player;
    [SerializeField] private PlayerAnimationHandler _playerAnimationHandler;
    [SerializeField] private SubmarineAudio _submarineAudio;
	private Vector3 _previousPosition;

    [HideInInspector] public bool movementDisabled;
    [HideInInspector] public bool underwater = true;

	[HideInInspector] public float speed;
	[HideInInspector] public float signedSpeed;
	private float engineSpeed;
    bool _engineRunning;

    void Start()
	{
		_previousPosition = player.transform.position;
	}

	/// <summary>
	/// Serialized input actions report nothing until enabled, so they follow this component's
	/// enabled state.
	/// </summary>
	void OnEnable()
	{
		_forward.Enable();
		_left.Enable();
        _right.Enable();
		_back.Enable();
	}

	void OnDisable()
	{
		_forward.Disable();
		_left.Disable();
		_right.Disable();
		_back.Disable();
	}

	void FixedUpdate()
	{
        var displacement = player.transform.position - _previousPosition;
		// Distance moved in one physics step, not per second.
		speed = displacement.magnitude;
        // Negative when moving against the facing; Mathf.Sign of zero is 1, so purely sideways
        // motion counts as positive.
        signedSpeed = displacement.magnitude * Mathf.Sign(Vector3.Dot(displacement, player.transform.forward));
        _previousPosition = player.transform.position;
	}
	
	void Update()
	{
        if (movementDisabled)
		{
			// While movement is disabled, the engine level drains at one per second and the
			// steering angle sent to the animation handler keeps its last value.
			engineSpeed = Mathf.Clamp(engineSpeed - Time.deltaTime, 0.0f, 3.0f);
            if(engineSpeed <= 0.0f && _engineRunning)
			{
				_submarineAudio.StopAudio();
                _engineRunning = false;
            }
            return;
		}

        float airControlMul = underwater ? 1.0f : _airControl;

        var q = _camera.transform.rotation * Quaternion.Inverse(player.transform.rotation);
        q.ToAngleAxis(out var angle, out var axis);
        // ToAngleAxis returns 0 to 360 degrees; wrapping values above 180 turns the body the short
        // way, e.g. 270 becomes -90.
        if (angle > 180.0f)
        {
	        angle -= 360.0f;
        }

        if (Mathf.Abs(angle) > 0.1f)
        {
	        // Torque is proportional to the remaining angle, e.g. 45 degrees with speed 1 gives
	        // about 0.785 rad/s of velocity change per second, scaled down by _airControl above water.
	        var velocity = axis.normalized * angle * _playerRotationSpeed * Mathf.Deg2Rad * airControlMul * Time.deltaTime;
			player.AddTorque(velocity, ForceMode.VelocityChange);
        }

		Vector2 dir = Vector2.zero;
        if (_forward.IsPressed())
        {
            dir.x += 1;
        }
        if (_left.IsPressed())
        {
            dir.y -= 1;
        }
        if (_right.IsPressed())
        {
            dir.y += 1;
        }
        if (_back.IsPressed())
        {
            dir.x -= 1;
        }

        float angleTowards = 0.0f;

		if (dir != Vector2.zero && underwater)
		{
			// Opposite keys cancel in dir; normalizing keeps a diagonal as strong as a single key.
			var toMove = (_camera.transform.forward * dir.x + _camera.transform.right * dir.y).normalized;
            player.AddForce(toMove * Time.deltaTime * _strength, ForceMode.VelocityChange);

			angleTowards = Vector3.SignedAngle(player.transform.forward, toMove, player.transform.up);

			// The level is clamped to 0–3; audio starts on the first thrusting frame, and after
			// 1.5 seconds of thrust it stops about 1.5 seconds after release.
			engineSpeed = Mathf.Clamp(engineSpeed + Time.deltaTime, 0.0f, 3.0f);
			if (engineSpeed > 0.0f && !_engineRunning)
			{
				_submarineAudio.StartAudio();
				_engineRunning = true;
			}
		}
		else
		{
			engineSpeed = Mathf.Clamp(engineSpeed - Time.deltaTime, 0.0f, 3.0f);
            if(engineSpeed <= 0.0f && _engineRunning)
			{
				_submarineAudio.StopAudio();
                _engineRunning = false;
            }
        }

        _playerAnimationHandler.SetTargetSteeringAngle(angleTowards);
	}
}
