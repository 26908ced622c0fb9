// Stand-in for the WpfPageTransitions library: a control that shows one page (a UserControl) at a
// time, without the transition animation.
using System.Windows.Controls;

namespace WpfPageTransitions
{
    public class PageTransition : UserControl
    {
        public void ShowPage(UserControl newPage)
        {
            Content = newPage;
        }
    }
}
