// Stand-in for Unity's UnityEngine.UI (no registry serves it): graphics and selectables as plain state, with Unity's value clamping and interactability rules.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public struct Navigation
    {
        public enum Mode
        {
            /// <summary>
            /// Only Automatic is defined in this stub, with Unity's value 3; Unity also has None,
            /// Horizontal, Vertical and Explicit.
            /// </summary>
            Automatic = 3
        }

        public Mode mode;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };

        // Interactable, and no CanvasGroup on this object or a parent turns interaction off.
        public bool IsInteractable()
        {
            if (!interactable)
            {
                return false;
            }
            // Unity skips disabled CanvasGroups and stops at one with ignoreParentGroups set; this
            // walk does neither.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        public void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }
    }

    public class Button : Selectable
    {
    }

    public class Slider : Selectable
    {
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] float m_Value;

        // Like Unity, changing the limit clamps the value again; the minimum is Unity's default, 0.
        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                this.value = m_Value;
            }
        }

        public float value
        {
            get => m_Value;
            // Only clamps; Unity also rounds when wholeNumbers is set and raises onValueChanged.
            set => m_Value = Mathf.Clamp(value, 0f, m_MaxValue);
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;

        public float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp01(value);
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }
}
