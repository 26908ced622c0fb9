using System;
using System.Windows;
using System.Windows.Controls;
using Brirotro.TelneVia.Custom.CircularProgressBar;
using Brirotro.TelneVia.ViewModels;
using static Brirotro.TelneVia.ViewModels.RecoveryTokenInputViewModel;
using LanguageDictionary = Tomers.WPF.Localization.LanguageDictionary;

namespace Brirotro.TelneVia.Views.QuickRecovery
{
    /// <summary>
    /// Interaction logic for ViewRecoveryTokenInput.xaml.
    /// </summary>
    public partial class ViewRecoveryTokenInput
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewRecoveryTokenInput"/> class.
        /// </summary>
        public ViewRecoveryTokenInput()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fired when this user control was loaded.
        /// </summary>
        /// <param name="sender"><inheritdoc /></param>
        /// <param name="e"><inheritdoc /></param>
        private void ViewRecoveryTokenInput_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The window view model is replaced by a dedicated one. On later Loaded events the
            // context is already that view model and is kept.
            if (DataContext is WindowQuickRecoveryViewModel)
            {
                // A code length of 10 is used when the window gives none.
                DataContext = new RecoveryTokenInputViewModel(((WindowQuickRecoveryViewModel)DataContext)?.RecoveryCodeLength ?? 10, ((WindowQuickRecoveryViewModel)DataContext)?.AccountSettingsObj, this);
            }

            // Fills the translated label with the code length, for example 10 as the required
            // number of characters.
            LabelInfo.Content = string.Format(LanguageDictionary.Current.Translate<string>("QuickRecoveryAdminTokenInfoLabel", "Content"), ((RecoveryTokenInputViewModel)DataContext).RecoveryCodeLength);
            ((RecoveryTokenInputViewModel)DataContext).SetState(States.Info);
        }

        /// <summary>
        /// Action when a user has focused on TextBox.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Parameters of this event.</param>
        private void UIElement_OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Unsubscribing means only the first focus clears the placeholder, so later focus
                // keeps typed text.
                textBox.GotFocus -= UIElement_OnGotFocus;
                textBox.Text = "";
            }
        }

        /// <summary>
        /// Action when user defocused TextBox.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Parameters of this event.</param>
        private void UIElement_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox && string.IsNullOrEmpty(textBox.Text))
            {
                // An empty box gets the placeholder back, and clearing on focus is re-armed.
                textBox.GotFocus += UIElement_OnGotFocus;
                // Setting the placeholder raises TextChanged, so CheckCodeInput also receives the
                // placeholder text.
                textBox.Text = LanguageDictionary.Current.Translate<string>("QuickRecoveryEnterRecoveryInfo", "Text");
            }

            // The progress indicator goes back to neutral on every focus loss, even when text
            // remains.
            circProBar?.SetState(CircularProgressBarSmallRefactored.CircleProgressBarStates.Neutral);
        }

        /// <summary>
        /// Action when user changed content of a TextBox.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Parameters of this event.</param>
        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Every change is validated, including clearing the box and restoring the placeholder.
            if (sender is TextBox && DataContext != null)
            {
                ((RecoveryTokenInputViewModel)DataContext).CheckCodeInput(((TextBox)sender).Text);
            }
        }
    }
}
