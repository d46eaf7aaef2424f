// Stand-in for UnityEngine.Color32, Color.magenta and the Mesh members that the path-finding grid uses (colors, Clear).
namespace UnityEngine
{
    public partial struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }
    }

    public partial struct Color
    {
        public static Color magenta { get { return new Color(1, 0, 1); } }
    }

    public sealed partial class Mesh
    {
        /// <summary>
        /// A field here, so element writes reach the mesh; Unity's colors getter returns a copy.
        /// </summary>
        public Color[] colors = new Color[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            colors = new Color[0];
        }
    }
}
