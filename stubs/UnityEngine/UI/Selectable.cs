// Stand-in for UnityEngine.UI's Selectable, Button, InputField and CanvasScaler (plain: values kept).
// Button.onClick is a host-side entry point: the host adds listeners and invokes it, as a click would.
using System;

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent
        {
            event Action listeners;
            public void AddListener(Action call) { listeners += call; }
            public void RemoveListener(Action call) { listeners -= call; }
            public void Invoke() { listeners?.Invoke(); }
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class CanvasScaler : Behaviour
    {
        public float matchWidthOrHeight;
        public Vector2 referenceResolution = new Vector2(800, 600);
    }
}
