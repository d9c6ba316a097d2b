// Stand-ins for the engine's art assets. Art is not rebuilt: each is a blank placeholder with a
// name and the few values the code reads.
namespace UnityEngine
{
    /// <summary>Art is not rebuilt: a sprite is a blank placeholder with a name.</summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Font : Object { }

    public class Material : Object
    {
        public Material() { }
        public Material(Material source) { }
        public Color color { get; set; } = Color.white;
    }
}
