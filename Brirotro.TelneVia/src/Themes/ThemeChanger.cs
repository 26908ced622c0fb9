using System;
using System.Windows;

namespace Brirotro.TelneVia.Themes
{
    /// <summary>
    /// Gives the add-in's windows and views the add-in's theme: the resources of Theme.xaml.
    /// </summary>
    public class ThemeChanger
    {
        public static ThemeChanger Instance { get; } = new ThemeChanger();

        private ResourceDictionary _theme;

        public void ChangeTheme(FrameworkElement element)
        {
            if (_theme == null)
            {
                _theme = new ResourceDictionary { Source = new Uri("/Brirotro.TelneVia;component/src/Themes/Theme.xaml", UriKind.Relative) };
            }

            element.Resources.MergedDictionaries.Add(_theme);
        }
    }
}
