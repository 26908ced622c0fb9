using System.Drawing;

namespace Brirotro.TelneVia.Custom.Helpers
{
  internal class ColorHelper
  {
    public static string ChangeHexColorBrightness(string color, float correctionFactor)
    {
      Color color1 = ColorTranslator.FromHtml(color);
      Color color2 = ColorHelper.ChangeColorBrightness(color1, correctionFactor);
      System.Convert.ToInt16(color2.R);
      System.Convert.ToInt16(color2.G);
      System.Convert.ToInt16(color2.B);
      return "#" + color2.R.ToString("X2") + color2.G.ToString("X2") + color2.B.ToString("X2");
    }

    public static Color ChangeColorBrightness(Color color, float correctionFactor)
    {
      float num1 = (float) color.R;
      float num2 = (float) color.G;
      float num3 = (float) color.B;
      if ((double) correctionFactor < 0.0)
      {
        correctionFactor = 1f + correctionFactor;
        num1 *= correctionFactor;
        num2 *= correctionFactor;
        num3 *= correctionFactor;
      }
      else
      {
        num1 = (255f - num1) * correctionFactor + num1;
        num2 = (255f - num2) * correctionFactor + num2;
        num3 = (255f - num3) * correctionFactor + num3;
      }
      return Color.FromArgb((int) color.A, (int) num1, (int) num2, (int) num3);
    }
  }
}
