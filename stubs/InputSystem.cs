// Stand-in for Unity's Input System package (UnityEngine.InputSystem): each PlayerInput owns its
// actions, and an action is performed or canceled by a stand-in call, for the example and tests.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions { get; } = new InputActionAsset();

        // A disabled PlayerInput delivers nothing.
        private void OnEnable() => actions.enabled = true;
        private void OnDisable() => actions.enabled = false;
    }

    public class InputActionAsset
    {
        internal bool enabled;
        private readonly Dictionary<string, InputAction> _actions = new Dictionary<string, InputAction>();

        public InputAction this[string actionName] =>
            _actions.TryGetValue(actionName, out var a) ? a : _actions[actionName] = new InputAction(this);
    }

    public class InputAction
    {
        private readonly InputActionAsset _asset;
        public event Action<CallbackContext> performed, canceled;

        internal InputAction(InputActionAsset asset) => _asset = asset;

        // Stand-in calls: the player presses (with a value such as a Vector2) or releases.
        public void Perform(object value = null) { if (_asset.enabled) performed?.Invoke(new CallbackContext(value)); }
        public void Cancel() { if (_asset.enabled) canceled?.Invoke(new CallbackContext(null)); }

        public struct CallbackContext
        {
            private readonly object _value;
            internal CallbackContext(object value) => _value = value;
            public T ReadValue<T>() where T : struct => _value is T t ? t : default;
        }
    }
}
