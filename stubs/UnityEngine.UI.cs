// Stand-in for Unity's UI library: only the members that GameManager.cs calls.
namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = string.Empty;
    }

    public class Image : Component
    {
        public Sprite sprite;

        public Color color = Color.white;
    }
}
