using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brirotro.TelneVia.Views.Custom
{
    /// <summary>
    /// Interaction logic for QuestionMark.xaml.
    /// </summary>
    public partial class QuestionMark
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuestionMark"/> class.
        /// </summary>
        public QuestionMark()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Action, when user clicked on the question mark.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Parameters of this event.</param>
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(TargetUrl))
            {
                Process.Start(TargetUrl);
            }
        }

        /// <summary>
        /// Gets or sets the URL opened when the question mark is clicked.
        /// </summary>
        public string TargetUrl
        {
            get => (string)GetValue(TargetUrlProperty);
            set => SetValue(TargetUrlProperty, value);
        }

        /// <summary>
        /// The dependency property of <see cref="TargetUrl"/>.
        /// </summary>
        public static readonly DependencyProperty TargetUrlProperty = DependencyProperty.Register("TargetUrl", typeof(string), typeof(QuestionMark), new PropertyMetadata(""));
    }
}
