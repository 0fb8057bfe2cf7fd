// Stand-in for Unity's UI (UnityEngine.UI: Slider, Image) and for UnityEngine.EventSystems, which
// robotGirl and scifiElf only import. Nothing is drawn.
namespace UnityEngine.UI
{
    /// <summary>
    /// The value is kept within minValue..maxValue.
    /// </summary>
    public class Slider : Component
    {
        float current;

        public float minValue { get; set; }

        public float maxValue { get; set; } = 1f;

        public float value
        {
            get { return current; }
            set { current = System.Math.Clamp(value, minValue, maxValue); }
        }
    }

    public class Image : Component
    {
        public Sprite sprite { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}
