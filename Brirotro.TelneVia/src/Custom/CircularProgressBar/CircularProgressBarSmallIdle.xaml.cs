using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Brirotro.TelneVia.Controllers.TransferManager;

namespace Brirotro.TelneVia.Custom.CircularProgressBar
{
    /// <summary>
    /// Interaction logic for CircularProgressBarSmallIdle.xaml
    /// A small rotating circle; while visible it turns in step with the others (ControllerSyncAnimation).
    /// </summary>
    public partial class CircularProgressBarSmallIdle : UserControl
    {
        public CircularProgressBarSmallIdle()
        {
            InitializeComponent();

            var rotation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));
            Storyboard.SetTarget(rotation, ellipseRotation);
            Storyboard.SetTargetProperty(rotation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));

            StoryBoardRotation = new Storyboard { RepeatBehavior = RepeatBehavior.Forever };
            StoryBoardRotation.Children.Add(rotation);
        }

        public Storyboard StoryBoardRotation { get; }

        private void CircularProgressBarSmallIdle_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                ControllerSyncAnimation.AddNewAnimationSync(this);
            }
            else
            {
                ControllerSyncAnimation.RemoveNewAnimationSync(this);
            }
        }
    }
}
