// A stand-in for the Unity engine's UI, TextMesh Pro and event system: the widgets hold their
// values and raise their events as the scripts in src/ expect.
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction calls;

        public void AddListener(UnityAction call)
        {
            calls += call;
        }

        public void Invoke()
        {
            calls?.Invoke();
        }
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> calls;

        public void AddListener(UnityAction<T0> call)
        {
            calls += call;
        }

        public void Invoke(T0 arg0)
        {
            calls?.Invoke(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable = true;

        /// <summary>
        /// The Image on the button's own object.
        /// </summary>
        public Image image
        {
            get { return GetComponent<Image>(); }
        }
    }

    public class Toggle : MonoBehaviour
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        private bool on;

        /// <summary>
        /// Setting a new value raises onValueChanged with it.
        /// </summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool AnyTogglesOn()
        {
            return GetComponentsInChildren<Toggle>().Any(toggle => toggle.isOn);
        }
    }

    public class Slider : MonoBehaviour
    {
        public float value;
        public float minValue = 0f;
        public float maxValue = 1f;

        public float normalizedValue
        {
            get { return maxValue == minValue ? 0f : (value - minValue) / (maxValue - minValue); }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        /// <summary>
        /// Set by the host when a button is pressed.
        /// </summary>
        public GameObject currentSelectedGameObject;

        private void Awake()
        {
            current = this;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text = string.Empty;
    }

    public class TMP_InputField : MonoBehaviour
    {
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public Graphic placeholder;
        private string value = string.Empty;

        /// <summary>
        /// Setting a new text raises onValueChanged with it.
        /// </summary>
        public string text
        {
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public int value;
    }
}
