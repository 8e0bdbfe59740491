/*
 * Connects named Input System actions to the ship and weapon components on the same object, gated
 * by a flag that death and respawn code can switch. Enabling the component registers this ship's
 * controller as the local instance and subscribes to each action. Disabling clears that
 * registration if it still points here and removes the same handlers. Every handler returns early
 * while control is off.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerInputRouter : MonoBehaviour
{
    /// <summary>
    /// Starts true, and SetControlEnabled is its only writer.
    /// </summary>
    private bool _controlEnabled = true;
    private PlayerInput _playerInput;
    private ShipController _shipController;
    private WeaponManager _weaponManager;

    private void Awake()
    {
        _playerInput = GetComponent<PlayerInput>();
        _shipController = GetComponent<ShipController>();
        _weaponManager = GetComponent<WeaponManager>();
    }

    private void OnEnable()
    {
        // Set before the PlayerInput check, so the local instance is registered even when no input
        // component exists.
        ShipController.LocalInstance = _shipController;

        if (_playerInput == null) return;

        // Each action name below is looked up in the asset, so every one of them needs to exist
        // there.
        InputActionAsset actions = _playerInput.actions;

        actions["Move"].performed += OnMove;
        actions["Move"].canceled += OnMoveCanceled;
        actions["Thrust"].performed += OnThrust;
        actions["Thrust"].canceled += OnThrustCanceled;
        actions["CancelMovement"].performed += OnCancelMovement;
        actions["CancelMovement"].canceled += OnCancelMovementCanceled;
        actions["Attack"].performed += OnAttack;
        actions["CycleWeapon"].performed += OnCycleWeapon;
    }

    private void OnDisable()
    {
        // Cleared only if it still refers to this ship, so another ship that has taken the slot
        // keeps it.
        if (ShipController.LocalInstance == _shipController)
            ShipController.LocalInstance = null;

        if (_playerInput == null) return;

        InputActionAsset actions = _playerInput.actions;

        actions["Move"].performed -= OnMove;
        actions["Move"].canceled -= OnMoveCanceled;
        actions["Thrust"].performed -= OnThrust;
        actions["Thrust"].canceled -= OnThrustCanceled;
        actions["CancelMovement"].performed -= OnCancelMovement;
        actions["CancelMovement"].canceled -= OnCancelMovementCanceled;
        actions["Attack"].performed -= OnAttack;
        actions["CycleWeapon"].performed -= OnCycleWeapon;
    }
    
    public void SetControlEnabled(bool enabled)
    {
        _controlEnabled = enabled;
        
        // Disabling also clears any input the ship is still holding, because the cancel callbacks
        // that would reset it are ignored while control is off.
        if (!enabled)
            _shipController.StopAllInput();
    }

    private void OnMove(InputAction.CallbackContext ctx)
    {
        if (!_controlEnabled) return;
        
        _shipController.SetMoveInput(ctx.ReadValue<Vector2>());
    }

    private void OnMoveCanceled(InputAction.CallbackContext ctx)
    {
        if (!_controlEnabled) return;
        
        // Releasing the move control resets steering to zero.
        _shipController.SetMoveInput(Vector2.zero);
    }

    private void OnThrust(InputAction.CallbackContext ctx)
    {
        if (!_controlEnabled) return;
        
        _shipController.BeginThrust();
    }

    private void OnThrustCanceled(InputAction.CallbackContext ctx)
    {
        if (!_controlEnabled) return;
        
        _shipController.EndThrust();
    }

    private void OnCancelMovement(InputAction.CallbackContext ctx)
    {
        if (!_controlEnabled) return;
        
        _shipController.BeginCancelMovement();
    }

    private void OnCancelMovementCanceled(InputAction.CallbackContext ctx)
    {
        if (!_controlEnabled) return;
        
        _shipController.EndCancelMovement();
    }

    private void OnAttack(InputAction.CallbackContext ctx)
    {
        if (!_controlEnabled) return;
        
        _weaponManager.HandleAttack();
    }

    private void OnCycleWeapon(InputAction.CallbackContext ctx)
    {
        if (!_controlEnabled) return;
        
        _weaponManager.HandleCycleWeapon();
    }
}
