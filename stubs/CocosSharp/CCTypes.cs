// Stand-in for the CocosSharp value types and enums (CCPoint, CCSizeI, CCColor3B/4B/4F, CCLineCap,
// CCViewResolutionPolicy) as the practice screen (GameScene, SongPage) uses them.
namespace CocosSharp
{
    public struct CCPoint
    {
        public float X;
        public float Y;

        public CCPoint(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct CCSizeI
    {
        public int Width;
        public int Height;

        public CCSizeI(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public struct CCColor3B
    {
        public byte R;
        public byte G;
        public byte B;

        public CCColor3B(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }
    }

    public struct CCColor4B
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        /// <summary>An opaque colour (alpha 255).</summary>
        public CCColor4B(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
            A = 255;
        }
    }

    public struct CCColor4F
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public CCColor4F(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }

    public enum CCLineCap
    {
        Butt,
        Round
    }

    /// <summary>
    /// Only ExactFit is defined here, while CocosSharp's enum also has ShowAll, NoBorder and other
    /// policies.
    /// </summary>
    public enum CCViewResolutionPolicy
    {
        ExactFit
    }
}
