/*
 * Colour helpers: RRGGBB hex text, with or without a leading '#', and a brightness shift that
 * moves the RGB channels toward black or white and keeps alpha.
 */
using System.Drawing;

namespace LorsaLio.LocalMoney.Features.Misc
{
    public static class ColorExtensions
    {
        // Two-digit uppercase hex components (RRGGBB), without alpha.
        public static string ToHex(this Color color) => $"{color.R:X2}{color.G:X2}{color.B:X2}";

        public static string ToHexWeb(this Color color) => "#" + ToHex(color);

        public static Color ChangeColorBrightness(this Color color, double correctionFactor)
        {
            double red = color.R;
            double green = color.G;
            double blue = color.B;

            if (correctionFactor < 0)
            {
                // A negative factor darkens by scaling: -0.25 becomes 0.75, so R=200 turns into
                // 150.
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                // A positive factor moves each channel that fraction of the way to 255: at 0.5,
                // R=100 becomes 155*0.5+100=177.5, cut to 177 by the int cast.
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }
            // Factors outside -1..1 push a channel outside 0..255, and Color.FromArgb then throws
            // ArgumentException.
            return Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
        }
    }
}
