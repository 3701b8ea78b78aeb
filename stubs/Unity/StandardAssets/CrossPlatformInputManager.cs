// Stand-in for the Standard Assets' CrossPlatformInputManager (UnityStandardAssets.CrossPlatformInput), which is not on this machine: virtual axes and buttons.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static readonly Dictionary<string, VirtualAxis> axes = new Dictionary<string, VirtualAxis>();
        static readonly Dictionary<string, VirtualButton> buttons = new Dictionary<string, VirtualButton>();

        public class VirtualAxis
        {
            public string name { get; }
            public float GetValue { get; private set; }

            public VirtualAxis(string name)
            {
                this.name = name;
            }

            public void Update(float value) => GetValue = value;

            public void Remove() => UnRegisterVirtualAxis(name);
        }

        // A button pressed in frame N reads as down during frame N + 1, as the engine's input does.
        class VirtualButton
        {
            public bool pressed;
            public int pressedFrame = -5, releasedFrame = -5;
        }

        public static void RegisterVirtualAxis(VirtualAxis axis) => axes[axis.name] = axis;

        public static void UnRegisterVirtualAxis(string name) => axes.Remove(name);

        // An axis nobody registered reads 0.
        public static float GetAxis(string name) => axes.TryGetValue(name, out var axis) ? axis.GetValue : 0f;

        static VirtualButton Button(string name)
        {
            if (!buttons.TryGetValue(name, out var button)) buttons[name] = button = new VirtualButton();
            return button;
        }

        public static void SetButtonDown(string name)
        {
            var button = Button(name);
            if (button.pressed) return;
            button.pressed = true;
            button.pressedFrame = Time.frameCount;
        }

        public static void SetButtonUp(string name)
        {
            var button = Button(name);
            button.pressed = false;
            button.releasedFrame = Time.frameCount;
        }

        // The host's new world starts with no axis or button held.
        internal static void Reset()
        {
            axes.Clear();
            buttons.Clear();
        }

        public static bool GetButton(string name) => Button(name).pressed;

        public static bool GetButtonDown(string name) => Button(name).pressedFrame == Time.frameCount - 1;

        public static bool GetButtonUp(string name) => Button(name).releasedFrame == Time.frameCount - 1;
    }
}
