// Part of the plain stand-in for Unity used to build and run the project without Unity.
namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public Material material { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        private string value = "";

        public string text
        {
            get { return value; }
            set { this.value = value ?? ""; }
        }
    }

    public class Mask : Behaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }
}

namespace UnityEngine.EventSystems
{
    // Only so the namespace exists.
    public class EventSystem : MonoBehaviour
    {
    }
}
