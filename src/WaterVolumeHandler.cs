/*
 * Switches the player between water and air each frame by comparing heights with the water plane,
 * and spawns splash effects when the tagged player enters or leaves this trigger. The camera's
 * height alone decides the reverb zone and global fog. The player transform's height decides
 * gravity, damping and the controller's underwater flag, so the two can disagree near the surface.
 * Splashes share one cooldown held in _cooldownRoutine, which is non-null while cooling down.
 */
using System.Collections;
using UnityEngine;

public class WaterVolumeHandler : MonoBehaviour
{
    [SerializeField] private float _linearDampingWater;
    [SerializeField] private float _angularDampingWater;

    [SerializeField] private float _linearDampingAir;
    [SerializeField] private float _angularDampingAir;

    [Space]
    [SerializeField] private GameObject _waterPlane;
    [SerializeField] private AudioReverbZone _waterReverbZone;
    [SerializeField] private Camera _playerCamera;

    [Space]
    [SerializeField] private GameObject _waterSplashFXIn;
    [SerializeField] private GameObject _waterSplashFXOut;
    [SerializeField] private string _playerObjectTag = "Player";
    [SerializeField] private float _fxCooldown = 1.0f;

    [SerializeField] private PlayerController _playerController;
    [SerializeField] private Transform _playerPosition;
    [SerializeField] private Rigidbody _playerRB;

    private Coroutine _cooldownRoutine;

    void Start()
    {
        // Starting a cooldown here means no splash spawns in the first _fxCooldown seconds.
        _cooldownRoutine = StartCoroutine(CooldownRoutine(_fxCooldown));
    }

    private IEnumerator CooldownRoutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Clearing the handle is what lets StartSplash spawn again.
        _cooldownRoutine = null;
    }

    void Update()
    {
        if (_playerCamera.transform.position.y < _waterPlane.transform.position.y)
        {
            _waterReverbZone.enabled = true;
            // RenderSettings.fog is global, so this sets it again every frame.
            RenderSettings.fog = true;
        }
        else
        {
            _waterReverbZone.enabled = false;
            RenderSettings.fog = false;
        }

        if (_playerPosition.position.y < _waterPlane.transform.position.y)
        {
            _playerRB.useGravity = false;
            _playerRB.linearDamping = _linearDampingWater;
            _playerRB.angularDamping = _angularDampingWater;
            // underwater lets PlayerController thrust and steer at full strength.
            _playerController.underwater = true;
		}
        else
        {
            _playerRB.linearDamping = _linearDampingAir;
            _playerRB.angularDamping = _angularDampingAir;
            _playerRB.useGravity = true;
            _playerController.underwater = false;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.tag == _playerObjectTag)
        {
            StartSplash(true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if(other.tag == _playerObjectTag)
        {
            StartSplash(false);
        }
    }

    private void StartSplash(bool splashIn)
    {
        // Enter and exit share the cooldown, so an exit within _fxCooldown seconds of an entry
        // splash makes no splash.
        if(_cooldownRoutine != null)
        {
            return;
        }

        Vector3 spawnAtPos = _playerPosition.transform.position;
        // The splash sits at the player's horizontal position, on the water surface.
        spawnAtPos.y = _waterPlane.transform.position.y;

        if (splashIn)
        {
            Instantiate(_waterSplashFXIn, spawnAtPos, Quaternion.identity);
		}
        else
        {
            Instantiate(_waterSplashFXOut, spawnAtPos, Quaternion.identity);
        }
        _cooldownRoutine = StartCoroutine(CooldownRoutine(_fxCooldown));
    }
}
