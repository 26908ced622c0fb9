using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media;

namespace Brirotro.TelneVia.Custom.Helpers
{
  /// <summary>
  /// This static class provides useful helper/getter methods concerning the user interface.
  /// </summary>
  public static class UIHelper
  {
    private static double _factor = -1.0;

    /// <summary>
    /// This methods tries to find anywhere in the visual tree parent object up to the given source object
    /// </summary>
    /// <typeparam name="T">Any class object instance</typeparam>
    /// <param name="child">Any Dependency object out an visual tree with a parent referrer</param>
    /// <returns>The looked up parent visual tree object.</returns>
    public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
    {
      //get parent item
      DependencyObject parentObject = VisualTreeHelper.GetParent(child);

      //we've reached the end of the tree
      if (parentObject == null)
      {
        return null;
      }

      //check if the parent matches the type we're looking for
      if (parentObject is T parent)
      {
        return parent;
      }
      else
      {
        //use recursion to proceed with next level
        return FindVisualParent<T>(parentObject);
      }
    }

    /// <summary>
    /// This methods tries to find anywhere in the visual tree child object up to the given source object
    /// </summary>
    /// <typeparam name="T">Any class object instance</typeparam>
    /// <param name="obj">Any Dependency object out an visual tree with a child referrer</param>
    /// <returns>The looked up parent visual tree object.</returns>
    public static T FindChild<T>(DependencyObject obj) where T : DependencyObject
    {
      if (obj == null) return null;
      int count = VisualTreeHelper.GetChildrenCount(obj);
      for (int i = 0; i < count; i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(obj, i);
        if (child != null && child is T)
        {
          return (T)child;
        }
        else
        {
          T childOfChild = FindChild<T>(child);
          if (childOfChild != null)
            return childOfChild;
        }
      }
      return null;
    }

    /// <summary>
    /// This methods calculate the DIP scaling factor of the primary display
    /// </summary>
    /// <returns>The DIP scaling factor</returns>
    public static double CalculateDpiScaleFactor()
    {
      if (_factor < 0)
      {
        try
        {
          using (var gfx = Graphics.FromHwnd(IntPtr.Zero))
            _factor = 96.0f / gfx.DpiX;
        }
        catch (Exception)
        {
          _factor = 1;
        }

        if (_factor <= 0.0)
          _factor = 1;
      }

      return _factor;
    }
  }
}
