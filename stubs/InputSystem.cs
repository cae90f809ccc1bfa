// Stand-in for Unity's Input System (UnityEngine.InputSystem): actions with their events, and a
// keyboard that the host presses (Keyboard is the stand-in's own: no device is here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        int performedFrame = -1;

        public InputAction(string name)
        {
            this.name = name;
        }

        public string name { get; }
        public event Action<CallbackContext> performed, canceled;
        public bool triggered => performedFrame == Time.frameCount;

        public void Enable()
        {
            if (!enabledActions.Contains(this))
            {
                enabledActions.Add(this);
            }
        }

        public void Disable() => enabledActions.Remove(this);

        internal void Perform(object value)
        {
            performedFrame = Time.frameCount;
            performed?.Invoke(new CallbackContext(value));
        }

        internal void Cancel() => canceled?.Invoke(new CallbackContext(null));

        public struct CallbackContext
        {
            readonly object value;

            internal CallbackContext(object value)
            {
                this.value = value;
            }

            public T ReadValue<T>() where T : struct => value is T v ? v : default;
        }
    }

    // Stand-in only: a key reaches every enabled action bound to it, performed in the coming frame.
    public static class Keyboard
    {
        public static void Press(string action, object value = null) => Bound(action).ForEach(a => a.Perform(value));
        public static void Release(string action) => Bound(action).ForEach(a => a.Cancel());
        static List<InputAction> Bound(string action) => InputAction.enabledActions.Where(a => a.name == action).ToList();
    }
}
