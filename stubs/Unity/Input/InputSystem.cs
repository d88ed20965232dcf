// Stand-in for Unity's Input System package (UnityEngine.InputSystem): a mouse whose position the console sets, and named actions the console triggers.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control
    {
        private Vector2? m_Value;

        /// <summary>
        /// The position the console set; the centre of the screen until then.
        /// </summary>
        public Vector2 value
        {
            get { return m_Value ?? new Vector2(Screen.width / 2f, Screen.height / 2f); }
            set { m_Value = value; }
        }

        public Vector2 ReadValue()
        {
            return value;
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        private static Mouse s_Current;

        public static Mouse current
        {
            get { return s_Current ?? (s_Current = new Mouse()); }
        }

        public Vector2Control position { get; } = new Vector2Control();
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly InputAction m_Action;

            public CallbackContext(InputAction action, InputActionPhase phase)
            {
                m_Action = action;
                this.phase = phase;
            }

            public InputActionPhase phase { get; }
            public InputAction action { get { return m_Action; } }
            public bool started { get { return phase == InputActionPhase.Started; } }
            public bool performed { get { return phase == InputActionPhase.Performed; } }
            public bool canceled { get { return phase == InputActionPhase.Canceled; } }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return m_Action != null ? m_Action.ReadValue<TValue>() : default(TValue);
            }
        }

        public InputAction(string name)
        {
            this.name = name;
        }

        public string name { get; }

        /// <summary>
        /// The action's value, set by the console; a Vector2 read with no value set is the mouse position.
        /// </summary>
        public object value;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (value is TValue v) return v;
            if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)Mouse.current.position.ReadValue();
            return default(TValue);
        }

        /// <summary>
        /// Used by the console: raises the event of that phase, as the device would.
        /// </summary>
        public void Trigger(InputActionPhase phase)
        {
            CallbackContext ctx = new CallbackContext(this, phase);
            Action<CallbackContext> handler = phase == InputActionPhase.Started ? started
                : phase == InputActionPhase.Performed ? performed
                : phase == InputActionPhase.Canceled ? canceled : null;
            handler?.Invoke(ctx);
        }
    }

    public class InputActionAsset
    {
        private readonly Dictionary<string, InputAction> m_Actions = new Dictionary<string, InputAction>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Actions are made on first use, so every name the code asks for exists.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction action;
            if (!m_Actions.TryGetValue(actionNameOrId, out action))
            {
                action = new InputAction(actionNameOrId);
                m_Actions[actionNameOrId] = action;
            }
            return action;
        }

        public InputAction this[string actionNameOrId]
        {
            get { return FindAction(actionNameOrId); }
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions = new InputActionAsset();
    }
}
