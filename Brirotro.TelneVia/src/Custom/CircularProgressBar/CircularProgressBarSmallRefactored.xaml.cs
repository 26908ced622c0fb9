using System.Windows.Controls;
using System.Windows.Media;

namespace Brirotro.TelneVia.Custom.CircularProgressBar
{
    /// <summary>
    /// Interaction logic for CircularProgressBarSmallRefactored.xaml: a small circle that shows the state of a check.
    /// </summary>
    public partial class CircularProgressBarSmallRefactored : UserControl
    {
        public enum CircleProgressBarStates
        {
            Neutral,
            Success,
            Error
        }

        public CircularProgressBarSmallRefactored()
        {
            InitializeComponent();
        }

        public void SetState(CircleProgressBarStates state)
        {
            switch (state)
            {
                case CircleProgressBarStates.Success:
                    StateCircle.Stroke = Brushes.Green;
                    break;
                case CircleProgressBarStates.Error:
                    StateCircle.Stroke = Brushes.Red;
                    break;
                default:
                    StateCircle.Stroke = Brushes.Gray;
                    break;
            }
        }
    }
}
