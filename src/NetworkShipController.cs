/*
 * Gives a networked ship's local control, audio listener and camera follow to its owning client
 * only, and copies the owner's thrust state to every other peer. On spawn it raises a shared
 * static count of live ships. Only on the owner does it enable the input, routing and bounce
 * components and listen for pause toggles. Each frame the owner writes its thrust flag into an
 * owner-writable network variable. The change callback then applies that flag on non-owner copies,
 * so remote ships show thrust too.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(ShipController))]
public class NetworkShipController : NetworkBehaviour
{
    /// <summary>
    /// Counts spawned instances in this process: it goes up in OnNetworkSpawn and down in
    /// OnNetworkDespawn, and OnCountChanged fires after each change.
    /// </summary>
    public static int ActiveCount { get; private set; }
    public static event System.Action OnCountChanged;

    private ShipController _shipController;
    private PlayerInput _playerInput;
    private PlayerInputRouter _playerInputRouter;
    private AudioSource _audioSource;
    private AudioListener _audioListener;
    private ShipBounce _shipBounce;

    private void Awake()
    {
        _shipController = GetComponent<ShipController>();
        _playerInput = GetComponent<PlayerInput>();
        _playerInputRouter = GetComponent<PlayerInputRouter>();
        _audioSource = GetComponent<AudioSource>();
        _audioListener = GetComponent<AudioListener>();
        _shipBounce = GetComponent<ShipBounce>();
    }

    /// <summary>
    /// Only the owner may write this value; other clients receive its updates through
    /// OnValueChanged.
    /// </summary>
    private readonly NetworkVariable<bool> _isThrusting =
        new(writePerm: NetworkVariableWritePermission.Owner);

    public override void OnNetworkSpawn()
    {
        ActiveCount++;
        OnCountChanged?.Invoke();

        _isThrusting.OnValueChanged += OnThrustChanged;

        if (IsOwner)
        {
            _shipController.enabled = true;
            if (_playerInput != null)
                _playerInput.enabled = true;

            if (_playerInputRouter != null)
                _playerInputRouter.enabled = true;

            if (_shipBounce != null) _shipBounce.enabled = true;

            // Removed again in OnNetworkDespawn, where removing a handler that was never added is
            // harmless for a C# event.
            SettingsScreen.OnPauseToggled += OnPauseToggled;
            
            Camera.main?.GetComponent<CameraController>()?.SetTarget(transform);
        }
        
        // Only the owner keeps a listener, so each client hears the scene from its own ship's
        // position.
        if (_audioListener != null)
            _audioListener.enabled = IsOwner;

        if (_audioSource != null)
        {
            // The owner hears its own ship as flat 2D sound, while remote ships use full 3D sound
            // that fades linearly between 5 and 50 units.
            _audioSource.spatialBlend = IsOwner ? 0f : 1f;

            if (!IsOwner)
            {
                _audioSource.rolloffMode = AudioRolloffMode.Linear;
                _audioSource.minDistance = 5f;
                _audioSource.maxDistance = 50f;
            }
        }
    }

    public override void OnNetworkDespawn()
    {
        ActiveCount--;
        OnCountChanged?.Invoke();

        _isThrusting.OnValueChanged -= OnThrustChanged;
        SettingsScreen.OnPauseToggled -= OnPauseToggled;
    }
    
    /// <summary>
    /// Pausing disables both the input component and the ship controller, and unpausing turns them
    /// back on.
    /// </summary>
    private void OnPauseToggled(bool paused)
    {
        if (_playerInput != null)
            _playerInput.enabled = !paused;

        _shipController.enabled = !paused;
    }

    private void Update()
    {
        if (!IsOwner) return;

        // Send thrust state to all peers via NetworkVariable
        _isThrusting.Value = _shipController.IsThrusting;
    }

    private void OnThrustChanged(bool previous, bool current)
    {
        // Only apply on non-owner clients — owner already has correct local state
        if (IsOwner) return;
        _shipController.SetThrustState(current);
    }
}
