/*
 * Lightens or darkens a color by scaling each RGB channel toward white for a positive factor or
 * toward black for a negative one, leaving alpha as it is; the hex overload parses an HTML color
 * string, adjusts it and formats it again.
 */
using System.Drawing;

namespace Brirotro.TelneVia.Custom.Helpers
{
  internal class ColorHelper
  {
    public static string ChangeHexColorBrightness(string color, float correctionFactor)
    {
      Color changedColor = ColorHelper.ChangeColorBrightness(ColorTranslator.FromHtml(color), correctionFactor);
      // Only R, G and B are written, so the hex result is always #RRGGBB and any alpha is lost.
      return "#" + changedColor.R.ToString("X2") + changedColor.G.ToString("X2") + changedColor.B.ToString("X2");
    }

    public static Color ChangeColorBrightness(Color color, float correctionFactor)
    {
      float red = color.R;
      float green = color.G;
      float blue = color.B;
      // Example: R=200 with factor -0.5 becomes 200*0.5=100; R=100 with factor 0.5 becomes
      // 155*0.5+100=177.5, which the int cast truncates to 177.
      if (correctionFactor < 0.0)
      {
        correctionFactor = 1f + correctionFactor;
        red *= correctionFactor;
        green *= correctionFactor;
        blue *= correctionFactor;
      }
      else
      {
        red = (255f - red) * correctionFactor + red;
        green = (255f - green) * correctionFactor + green;
        blue = (255f - blue) * correctionFactor + blue;
      }
      // Factors between -1 and 1 keep every channel within 0-255; outside that range
      // Color.FromArgb throws ArgumentException.
      return Color.FromArgb(color.A, (int) red, (int) green, (int) blue);
    }
  }
}
