// A stand-in for Eto.Drawing, written for Caddis: not Eto's code. Only the members the Caddis Rhino
// plug-in calls.
namespace Eto.Drawing
{
    public struct Color
    {
        public int Ab { get; }
        public int Rb { get; }
        public int Gb { get; }
        public int Bb { get; }

        public Color(int red, int green, int blue, int alpha)
        {
            Rb = red;
            Gb = green;
            Bb = blue;
            Ab = alpha;
        }

        public static Color FromArgb(int red, int green, int blue, int alpha = 255) => new Color(red, green, blue, alpha);
    }
}
