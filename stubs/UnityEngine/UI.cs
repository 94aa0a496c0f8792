// Stand-in for Unity's UI and TextMeshPro (not the packages themselves): state only, nothing drawn, no UnityEvents.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable { }

    public class Toggle : Selectable
    {
        public bool isOn = true;
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class Slider : Selectable
    {
        [SerializeField] float valueField;
        /// <summary>
        /// This always clamps to 0..1, while Unity's Slider clamps to its minValue and maxValue,
        /// which default to 0 and 1.
        /// </summary>
        public float value { get => valueField; set => valueField = Math.Clamp(value, 0f, 1f); }
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public int horizontal => left + right;
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        [SerializeField] RectOffset paddingField = new RectOffset();
        readonly float[,] totals = new float[2, 3];

        public RectOffset padding => paddingField;
        protected RectTransform rectTransform => (RectTransform)transform;
        protected List<RectTransform> rectChildren { get; } = new List<RectTransform>();

        public virtual void CalculateLayoutInputHorizontal()
        {
            rectChildren.Clear();
            foreach (var child in transform.children)
                if (child.gameObject.activeInHierarchy)
                    rectChildren.Add((RectTransform)child);
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        // Places a child on one axis; y is counted downward from the top.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (axis == 0)
            {
                rect.position.x = pos;
                rect.sizeDelta.x = size;
            }
            else
            {
                rect.position.y = -pos;
                rect.sizeDelta.y = size;
            }
        }

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            totals[axis, 0] = totalMin;
            totals[axis, 1] = totalPreferred;
            totals[axis, 2] = totalFlexible;
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }
}
