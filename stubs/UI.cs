// Stand-in for the engine's UI (UnityEngine.UI, UnityEngine.Events) and TextMeshPro (TMPro):
// nothing is drawn; the host reads the values. Not the engine itself.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0)
        {
            foreach (var call in listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public float fillAmount = 1f;
        public Color color = Color.white;
    }

    public class RawImage : Behaviour
    {
        public Color color = Color.white;
    }

    public class Slider : Behaviour
    {
        [SerializeField] float m_Value;
        public float minValue, maxValue = 1f;
        public readonly UnityEvent<float> onValueChanged = new UnityEvent<float>();

        /// <summary>Clamped to the range; a change raises onValueChanged.</summary>
        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
    }
}
