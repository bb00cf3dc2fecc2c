// Stand-in for Unity's UI package (UnityEngine.UI): the widgets' state only, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class Dropdown : Selectable
    {
        public List<OptionData> options = new List<OptionData>();
        public int value;

        public class OptionData
        {
            public string text;
        }

        public void ClearOptions() => options.Clear();
        /// <summary>
        /// Does nothing in this stub, while Unity's Dropdown updates its caption to show the option
        /// at value.
        /// </summary>
        public void RefreshShownValue() { }
    }
}
