/*
 * Builds one row of the settings dialog, and the control's Name decides which setting the row
 * shows. SetBindings matches Name against the key constants, fills the label and tooltip from
 * LanguageDictionary, reveals the check box, numeric stepper or value label that setting needs,
 * and binds them to SettingsBindObj on the DataContext. It must run after DataContext is assigned,
 * because each binding takes the DataContext of that moment as its Source. Once loaded, the row
 * reacts to check box and stepper changes. It may show a warning line beneath its content, which
 * grows the row from 35 to 70 units. Which warning appears depends on the cached warning texts,
 * the current text box content and the string limits in SetUpperLimit and SetButtomLimit, which
 * CheckForLimits parses on each event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tomers.WPF.Localization;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;
using Brirotro.TelneVia.Custom;
using System.Windows.Media.Animation;
using System.Media;

namespace Brirotro.TelneVia.Views.SettingsDialog
{
    /// <summary>
    /// Interaction logic for SettingEntry.xaml
    /// </summary>
    public partial class SettingEntry : UserControl
    {
        /// <summary>
        /// Each key has three uses: SetBindings matches it against the control's Name, it is the
        /// translation key for the label text, and with "TT" appended it is the translation key for
        /// the tooltip.
        /// </summary>
        public const string SettingEntry_AutomaticVerificationTimespan = "automaticVerificationTimespan";
        public const string SettingEntry_ShowPaperclipHint = "showPaperclipHint";
        public const string SettingEntry_ShowTermsOfUse = "showTermsOfUse";
        public const string SettingEntry_StorePasswords = "storePasswords";
        public const string SettingEntry_UILanguagePreset = "uiLanguagePreset";
        public const string SettingEntry_RecipientLanguagePreset = "recipientLanguagePreset";
        public const string SettingEntry_LogLevel = "logLevel";
        public const string SettingEntry_UploadHistoryGracePeriod = "uploadHistoryGracePeriod";
        public const string SettingEntry_KeepIncomingAttachmentSizeMax = "keepIncomingAttachmentSizeMax";
        public const string SettingEntry_KeepOutgoingAttachmentSizeMax = "keepOutgoingAttachmentSizeMax";
        public const string SettingEntry_KeepIncomingAttachmentSizePrompt = "keepIncomingAttachmentSizePrompt";
        public const string SettingEntry_KeepOutgoingAttachmentSizePrompt = "keepOutgoingAttachmentSizePrompt";
        public const string SettingEntry_ForceCryptshareAttachmentSizeMin = "forceCryptshareAttachmentSizeMin";
        public const string SettingEntry_AllowSettingsFromPropertyFiles = "allowSettingsFromPropertyFiles";

        /// <summary>
        /// Translation keys for the two warning texts, which only the KeepOutgoingAttachmentSizeMax
        /// case loads. The "Exhaust" text becomes the out-of-range warning and the "Exceed" text
        /// becomes the warning shown for an unchecked box.
        /// </summary>
        public const string SettingEntry_SettingsExchangeMayExhaustWarning = "SettingsExchangeMayExhaustWarning";
        public const string SettingEntry_SettingsExchangeMayExceedWarning = "SettingsExchangeMayExceedWarning";

        /// <summary>
        /// Passed as the second argument of every LanguageDictionary.Translate call in this class,
        /// next to the setting key.
        /// </summary>
        public static string ContentString = "Content"; //used for LanguageDictionary methods

        /// <summary>
        /// Stored flag behind SetWarningTextVisibility. Height and warning visibility change only
        /// when OnSetWarningTextVisibility is applied, not when this field alone is written.
        /// </summary>
        private bool _SetWarningTextVisibility;

        /// <summary>
        /// Warning texts shared by the event handlers. An empty string means that kind of warning
        /// is never shown. They are filled either by the KeepOutgoingAttachmentSizeMax case of
        /// SetBindings or by the two warning-text dependency property callbacks, and whichever runs
        /// last wins.
        /// </summary>
        string warningTextLimitExceeds = "";
        string warningTextDisableCheckbox = "";

        /// <summary>
        /// Lets the Loaded handler attach the stepper and check box handlers once, because WPF can
        /// raise Loaded again when the control re-enters the visual tree.
        /// </summary>
        public bool clickEventWasHooked;

        /// <summary>
        /// Each row starts with its warning collapsed, so it opens at the compact height of 35
        /// until a handler decides a warning is due.
        /// </summary>
        public SettingEntry()
        {
            InitializeComponent();
            clickEventWasHooked = false;
            OnSetWarningTextVisibility(false);
        }

        //Binding is not possible in the constructor, as the DataContext is not available at this point
        public void SetBindings()
        {
            // Only one case runs, chosen by Name. A Name that matches no constant leaves the row
            // as the XAML defines it, with nothing bound. Calling SetBindings again replaces the
            // earlier binding on each property it touches, with the DataContext current at that
            // time as the new Source.
            switch (Name)
            {
                // The automatic verification timespan uses a check box and a stepper limited to 5
                // through 300. The check box is bound to a separate Bool property, while the
                // stepper edits the number itself.
                case SettingEntry_AutomaticVerificationTimespan:
                    lbSettingName.Content = LanguageDictionary.Current.Translate<string>(SettingEntry_AutomaticVerificationTimespan, ContentString);
                    ToolTip = LanguageDictionary.Current.Translate<string>(SettingEntry_AutomaticVerificationTimespan + "TT", ContentString);

                    checkBox.Visibility = Visibility.Visible;
                    numericStepper.Visibility = Visibility.Visible;

                    numericStepper.Minimum = 5;
                    numericStepper.Maximum = 300;

                    // With the PropertyChanged trigger, every stepper change is written into
                    // SettingsBindObj at once instead of waiting until focus leaves the control.
                    Binding numericStepperAutomaticVerificationTimespanModel = new Binding("SettingsBindObj.AutomaticVerificationTimespan")
                    {
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    // IntegerUpDown.ValueProperty is the Xceed stepper's value, so the bound
                    // source property is read and written as the stepper's number.
                    numericStepper.SetBinding(IntegerUpDown.ValueProperty, numericStepperAutomaticVerificationTimespanModel);

                    Binding checkBoxAutomaticVerificationTimespanModel = new Binding("SettingsBindObj.AutomaticVerificationTimespanBool")
                    {
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    // Binds the check box state two-way through the standard
                    // ToggleButton.IsChecked property, which CheckBox inherits.
                    checkBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, checkBoxAutomaticVerificationTimespanModel);

                    // This visibility binding sets no Source, so its path resolves against
                    // gridContent's own DataContext. This binding and the enabled binding below
                    // target gridContent, not the whole control, so only the inner content hides
                    // or greys out for this setting.
                    Binding visibilityAutomaticVerificationTimespanModel = new Binding("SettingsBindObj.AutomaticVerificationTimespanIsVisible")
                    {
                        Converter = new BoolToCollapsedConverter(),
                        Path = new PropertyPath("SettingsBindObj.AutomaticVerificationTimespanIsVisible"),
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    // The visibility flag passes through BoolToCollapsedConverter before it
                    // reaches gridContent's Visibility.
                    gridContent.SetBinding(VisibilityProperty, visibilityAutomaticVerificationTimespanModel);

                    Binding enabledAutomaticVerificationTimespanModel = new Binding("SettingsBindObj.AutomaticVerificationTimespanIsEnabled")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    gridContent.SetBinding(IsEnabledProperty, enabledAutomaticVerificationTimespanModel);
                    break;
                // Paperclip hint has a check box only. From this case on, the visibility and
                // enabled bindings are set on the user control itself, so hiding the setting
                // removes the entire row.
                case SettingEntry_ShowPaperclipHint:
                    lbSettingName.Content = LanguageDictionary.Current.Translate<string>(SettingEntry_ShowPaperclipHint, ContentString);
                    ToolTip = LanguageDictionary.Current.Translate<string>(SettingEntry_ShowPaperclipHint + "TT", ContentString);

                    checkBox.Visibility = Visibility.Visible;

                    Binding checkBoxShowPaperclipHintModel = new Binding("SettingsBindObj.ShowPaperclipHint")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    checkBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, checkBoxShowPaperclipHintModel);

                    Binding visibilityShowPaperclipHintModel = new Binding("SettingsBindObj.ShowPaperclipHintIsVisible")
                    {
                        Converter = new BoolToCollapsedConverter(),
                        Path = new PropertyPath("SettingsBindObj.ShowPaperclipHintIsVisible"),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    // Because this targets the control's own Visibility, it also hides the warning
                    // line and the label, not only the editor.
                    SetBinding(VisibilityProperty, visibilityShowPaperclipHintModel);

                    Binding enabledShowPaperclipHintModel = new Binding("SettingsBindObj.ShowPaperclipHintIsEnabled")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(IsEnabledProperty, enabledShowPaperclipHintModel);
                    break;
                // Terms of use follows the same pattern as the paperclip hint: a bound check box
                // plus bound visibility and enabled state for the row.
                case SettingEntry_ShowTermsOfUse:
                    lbSettingName.Content = LanguageDictionary.Current.Translate<string>(SettingEntry_ShowTermsOfUse, ContentString);
                    ToolTip = LanguageDictionary.Current.Translate<string>(SettingEntry_ShowTermsOfUse + "TT", ContentString);

                    checkBox.Visibility = Visibility.Visible;

                    Binding checkBoxShowTermsOfUseModel = new Binding("SettingsBindObj.ShowTermsOfUse")
                    {
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    checkBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, checkBoxShowTermsOfUseModel);

                    Binding visibilityShowTermsOfUseModel = new Binding("SettingsBindObj.ShowTermsOfUseIsVisible")
                    {
                        Converter = new BoolToCollapsedConverter(),
                        Path = new PropertyPath("SettingsBindObj.ShowTermsOfUseIsVisible"),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(VisibilityProperty, visibilityShowTermsOfUseModel);

                    Binding enabledShowTermsOfUseModel = new Binding("SettingsBindObj.ShowTermsOfUseIsEnabled")
                    {
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(IsEnabledProperty, enabledShowTermsOfUseModel);
                    break;
                // Store passwords uses the same check box pattern. Its check box binding sets no
                // UpdateSourceTrigger, so the default trigger of IsChecked applies.
                case SettingEntry_StorePasswords:
                    lbSettingName.Content = LanguageDictionary.Current.Translate<string>(SettingEntry_StorePasswords, ContentString);
                    ToolTip = LanguageDictionary.Current.Translate<string>(SettingEntry_StorePasswords + "TT", ContentString);

                    checkBox.Visibility = Visibility.Visible;

                    Binding checkBoxStorePasswordsModel = new Binding("SettingsBindObj.StorePasswords")
                    {
                        Source = DataContext,
                    };
                    checkBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, checkBoxStorePasswordsModel);

                    Binding visibilityStorePasswordsModel = new Binding("SettingsBindObj.StorePasswordsIsVisible")
                    {
                        Converter = new BoolToCollapsedConverter(),
                        Path = new PropertyPath("SettingsBindObj.StorePasswordsIsVisible"),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(VisibilityProperty, visibilityStorePasswordsModel);

                    Binding enabledStorePasswordsModel = new Binding("SettingsBindObj.StorePasswordsIsEnabled")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(IsEnabledProperty, enabledStorePasswordsModel);
                    break;
                // UI language preset has no editor. lbSettingValue is revealed and shows the bound
                // preset as read-only content.
                case SettingEntry_UILanguagePreset:
                    lbSettingName.Content = LanguageDictionary.Current.Translate<string>(SettingEntry_UILanguagePreset, ContentString);
                    ToolTip = LanguageDictionary.Current.Translate<string>(SettingEntry_UILanguagePreset + "TT", ContentString);

                    lbSettingValue.Visibility = Visibility.Visible;

                    Binding labelUiLanguagePresetModel = new Binding("SettingsBindObj.UiLanguagePreset")
                    {
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged 
                    };
                    // ContentProperty resolves here to the inherited ContentControl property, so
                    // the label displays whatever object the source property holds.
                    lbSettingValue.SetBinding(ContentProperty, labelUiLanguagePresetModel);

                    Binding visibilityUiLanguagePresetModel = new Binding("SettingsBindObj.UiLanguagePresetIsVisible")
                    {
                        Converter = new BoolToCollapsedConverter(),
                        Path = new PropertyPath("SettingsBindObj.UiLanguagePresetIsVisible"),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(VisibilityProperty, visibilityUiLanguagePresetModel);

                    Binding enabledUiLanguagePresetModel = new Binding("SettingsBindObj.UiLanguagePresetIsEnabled")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(IsEnabledProperty, enabledUiLanguagePresetModel);
                    break;
                // Recipient language preset works like the UI language row: the value label
                // displays the bound preset.
                case SettingEntry_RecipientLanguagePreset:
                    lbSettingName.Content = LanguageDictionary.Current.Translate<string>(SettingEntry_RecipientLanguagePreset, ContentString);
                    ToolTip = LanguageDictionary.Current.Translate<string>(SettingEntry_RecipientLanguagePreset + "TT", ContentString);

                    lbSettingValue.Visibility = Visibility.Visible;

                    Binding labelRecipientLanguagePresetModel = new Binding("SettingsBindObj.RecipientLanguagePreset")
                    {
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    lbSettingValue.SetBinding(ContentProperty, labelRecipientLanguagePresetModel);

                    Binding visibilityRecipientLanguagePresetModel = new Binding("SettingsBindObj.RecipientLanguagePresetIsVisible")
                    {
                        Converter = new BoolToCollapsedConverter(),
                        Path = new PropertyPath("SettingsBindObj.RecipientLanguagePresetIsVisible"),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(VisibilityProperty, visibilityRecipientLanguagePresetModel);

                    Binding enabledRecipientLanguagePresetModel = new Binding("SettingsBindObj.RecipientLanguagePresetIsEnabled")
                    {
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(IsEnabledProperty, enabledRecipientLanguagePresetModel);
                    break;
                // Log level is exposed through LogLevelBool, so the row offers only an on/off
                // choice rather than a list of levels.
                case SettingEntry_LogLevel:
                    lbSettingName.Content = LanguageDictionary.Current.Translate<string>(SettingEntry_LogLevel, ContentString);
                    ToolTip = LanguageDictionary.Current.Translate<string>(SettingEntry_LogLevel + "TT", ContentString);

                    checkBox.Visibility = Visibility.Visible;

                    Binding checkBoxLogLevelModel = new Binding("SettingsBindObj.LogLevelBool")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    checkBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, checkBoxLogLevelModel);

                    Binding visibilityLogLevelModel = new Binding("SettingsBindObj.LogLevelIsVisible")
                    {
                        Converter = new BoolToCollapsedConverter(),
                        Path = new PropertyPath("SettingsBindObj.LogLevelIsVisible"),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged 
                    };
                    SetBinding(VisibilityProperty, visibilityLogLevelModel);

                    Binding enabledLogLevelModel = new Binding("SettingsBindObj.LogLevelIsEnabled")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(IsEnabledProperty, enabledLogLevelModel);
                    break;
                // Upload history grace period uses a check box plus a stepper with a lower bound
                // of 1. No Maximum is set here, so the stepper keeps whatever maximum it already
                // has.
                case SettingEntry_UploadHistoryGracePeriod:
                    lbSettingName.Content = LanguageDictionary.Current.Translate<string>(SettingEntry_UploadHistoryGracePeriod, ContentString);
                    ToolTip = LanguageDictionary.Current.Translate<string>(SettingEntry_UploadHistoryGracePeriod + "TT", ContentString);

                    checkBox.Visibility = Visibility.Visible;
                    numericStepper.Visibility = Visibility.Visible;

                    numericStepper.Minimum = 1;

                    Binding numericStepperUploadHistoryGracePeriodModel = new Binding("SettingsBindObj.UploadHistoryGracePeriod")
                    {
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged 
                    };
                    numericStepper.SetBinding(IntegerUpDown.ValueProperty, numericStepperUploadHistoryGracePeriodModel);

                    Binding checkBoxUploadHistoryGracePeriodModel = new Binding("SettingsBindObj.UploadHistoryGracePeriodBool")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    checkBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, checkBoxUploadHistoryGracePeriodModel);

                    Binding visibilityUploadHistoryGracePeriodModel = new Binding("SettingsBindObj.UploadHistoryGracePeriodIsVisible")
                    {
                        Converter = new BoolToCollapsedConverter(),
                        Path = new PropertyPath("SettingsBindObj.UploadHistoryGracePeriodIsVisible"),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(VisibilityProperty, visibilityUploadHistoryGracePeriodModel);

                    Binding enabledUploadHistoryGracePeriodModel = new Binding("SettingsBindObj.UploadHistoryGracePeriodIsEnabled")
                    {
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged 
                    };
                    SetBinding(IsEnabledProperty, enabledUploadHistoryGracePeriodModel);
                    break;
                // Every attachment size case from here on binds the stepper value through
                // RangeToZeroConverter and allows 0 as the stepper minimum.
                case SettingEntry_KeepIncomingAttachmentSizeMax:
                    lbSettingName.Content = LanguageDictionary.Current.Translate<string>(SettingEntry_KeepIncomingAttachmentSizeMax, ContentString);
                    ToolTip = LanguageDictionary.Current.Translate<string>(SettingEntry_KeepIncomingAttachmentSizeMax + "TT", ContentString);

                    checkBox.Visibility = Visibility.Visible;
                    numericStepper.Visibility = Visibility.Visible;

                    numericStepper.Minimum = 0;

                    Binding numericStepperKeepIncomingAttachmentSizeMaxModel = new Binding("SettingsBindObj.KeepIncomingAttachmentSizeMax")
                    {
                        Converter = new RangeToZeroConverter(),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    // The converter sits between SettingsBindObj and the stepper in both
                    // directions, so the stepper does not show the raw source value unchanged.
                    numericStepper.SetBinding(IntegerUpDown.ValueProperty, numericStepperKeepIncomingAttachmentSizeMaxModel);

                    Binding checkBoxKeepIncomingAttachmentSizeMaxModel = new Binding("SettingsBindObj.KeepIncomingAttachmentSizeMaxBool")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    checkBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, checkBoxKeepIncomingAttachmentSizeMaxModel);

                    Binding visibilityKeepIncomingAttachmentSizeMaxModel = new Binding("SettingsBindObj.KeepIncomingAttachmentSizeMaxIsVisible")
                    {
                        Converter = new BoolToCollapsedConverter(),
                        Path = new PropertyPath("SettingsBindObj.KeepIncomingAttachmentSizeMaxIsVisible"),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(VisibilityProperty, visibilityKeepIncomingAttachmentSizeMaxModel);

                    Binding enabledKeepIncomingAttachmentSizeMaxModel = new Binding("SettingsBindObj.KeepIncomingAttachmentSizeMaxIsEnabled")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(IsEnabledProperty, enabledKeepIncomingAttachmentSizeMaxModel);
                    break;
                // The outgoing size limit is the only case that loads the two warning texts. Those
                // texts are what turn on the unchecked-box warning and the out-of-range warning in
                // the handlers below.
                case SettingEntry_KeepOutgoingAttachmentSizeMax:
                    lbSettingName.Content = LanguageDictionary.Current.Translate<string>(SettingEntry_KeepOutgoingAttachmentSizeMax, ContentString);
                    ToolTip = LanguageDictionary.Current.Translate<string>(SettingEntry_KeepOutgoingAttachmentSizeMax + "TT", ContentString);

                    checkBox.Visibility = Visibility.Visible;
                    numericStepper.Visibility = Visibility.Visible;

                    numericStepper.Minimum = 0;

                    Binding numericStepperKeepOutgoingAttachmentSizeMaxModel = new Binding("SettingsBindObj.KeepOutgoingAttachmentSizeMax")
                    {
                        Converter = new RangeToZeroConverter(),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    numericStepper.SetBinding(IntegerUpDown.ValueProperty, numericStepperKeepOutgoingAttachmentSizeMaxModel);

                    Binding checkBoxKeepOutgoingAttachmentSizeMaxModel = new Binding("SettingsBindObj.KeepOutgoingAttachmentSizeMaxBool")
                    {
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    checkBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, checkBoxKeepOutgoingAttachmentSizeMaxModel);

                    Binding visibilityKeepOutgoingAttachmentSizeMaxModel = new Binding("SettingsBindObj.KeepOutgoingAttachmentSizeMaxIsVisible")
                    {
                        Converter = new BoolToCollapsedConverter(),
                        Path = new PropertyPath("SettingsBindObj.KeepOutgoingAttachmentSizeMaxIsVisible"),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(VisibilityProperty, visibilityKeepOutgoingAttachmentSizeMaxModel);

                    Binding enabledKeepOutgoingAttachmentSizeMaxModel = new Binding("SettingsBindObj.KeepOutgoingAttachmentSizeMaxIsEnabled")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(IsEnabledProperty, enabledKeepOutgoingAttachmentSizeMaxModel);

                    // Translated when SetBindings runs, so they overwrite any texts set earlier
                    // through SetWarningTextLimitExceeds or SetWarningTextDisableCheckbox. A later
                    // assignment to those properties overwrites them again.
                    warningTextLimitExceeds = LanguageDictionary.Current.Translate<string>(SettingEntry_SettingsExchangeMayExhaustWarning, ContentString);
                    warningTextDisableCheckbox = LanguageDictionary.Current.Translate<string>(SettingEntry_SettingsExchangeMayExceedWarning, ContentString);
                    break;
                // Incoming prompt threshold uses the same stepper-and-check-box pairing as the
                // size limits, with the stepper minimum at 0.
                case SettingEntry_KeepIncomingAttachmentSizePrompt:
                    lbSettingName.Content = LanguageDictionary.Current.Translate<string>(SettingEntry_KeepIncomingAttachmentSizePrompt, ContentString);
                    ToolTip = LanguageDictionary.Current.Translate<string>(SettingEntry_KeepIncomingAttachmentSizePrompt + "TT", ContentString);

                    checkBox.Visibility = Visibility.Visible;
                    numericStepper.Visibility = Visibility.Visible;

                    numericStepper.Minimum = 0;

                    checkBox.Visibility = Visibility.Visible;

                    Binding numericStepperKeepIncomingAttachmentSizePromptModel = new Binding("SettingsBindObj.KeepIncomingAttachmentSizePrompt")
                    {
                        Converter = new RangeToZeroConverter(),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    numericStepper.SetBinding(IntegerUpDown.ValueProperty, numericStepperKeepIncomingAttachmentSizePromptModel);

                    Binding checkBoxKeepIncomingAttachmentSizePromptModel = new Binding("SettingsBindObj.KeepIncomingAttachmentSizePromptBool")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    checkBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, checkBoxKeepIncomingAttachmentSizePromptModel);

                    Binding visibilityKeepIncomingAttachmentSizePromptModel = new Binding("SettingsBindObj.KeepIncomingAttachmentSizePromptIsVisible")
                    {
                        Converter = new BoolToCollapsedConverter(),
                        Path = new PropertyPath("SettingsBindObj.KeepIncomingAttachmentSizePromptIsVisible"),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(VisibilityProperty, visibilityKeepIncomingAttachmentSizePromptModel);

                    Binding enabledKeepIncomingAttachmentSizePromptModel = new Binding("SettingsBindObj.KeepIncomingAttachmentSizePromptIsEnabled")
                    {
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(IsEnabledProperty, enabledKeepIncomingAttachmentSizePromptModel);
                    break;
                // Outgoing prompt threshold mirrors the incoming one: a converted stepper value, a
                // Bool check box and bound row visibility and enabled state.
                case SettingEntry_KeepOutgoingAttachmentSizePrompt:
                    lbSettingName.Content = LanguageDictionary.Current.Translate<string>(SettingEntry_KeepOutgoingAttachmentSizePrompt, ContentString);
                    ToolTip = LanguageDictionary.Current.Translate<string>(SettingEntry_KeepOutgoingAttachmentSizePrompt + "TT", ContentString);

                    checkBox.Visibility = Visibility.Visible;
                    numericStepper.Visibility = Visibility.Visible;

                    numericStepper.Minimum = 0;

                    Binding numericStepperKeepOutgoingAttachmentSizePromptModel = new Binding("SettingsBindObj.KeepOutgoingAttachmentSizePrompt")
                    {
                        Converter = new RangeToZeroConverter(),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    numericStepper.SetBinding(IntegerUpDown.ValueProperty, numericStepperKeepOutgoingAttachmentSizePromptModel);

                    Binding checkBoxKeepOutgoingAttachmentSizePromptModel = new Binding("SettingsBindObj.KeepOutgoingAttachmentSizePromptBool")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    checkBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, checkBoxKeepOutgoingAttachmentSizePromptModel);

                    Binding visibilityKeepOutgoingAttachmentSizePromptModel = new Binding("SettingsBindObj.KeepOutgoingAttachmentSizePromptIsVisible")
                    {
                        Converter = new BoolToCollapsedConverter(),
                        Path = new PropertyPath("SettingsBindObj.KeepOutgoingAttachmentSizePromptIsVisible"),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged 
                    };
                    SetBinding(VisibilityProperty, visibilityKeepOutgoingAttachmentSizePromptModel);

                    Binding enabledKeepOutgoingAttachmentSizePromptModel = new Binding("SettingsBindObj.KeepOutgoingAttachmentSizePromptIsEnabled")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(IsEnabledProperty, enabledKeepOutgoingAttachmentSizePromptModel);
                    break;
                // Minimum attachment size for forcing the transfer uses the same stepper pattern
                // with a minimum of 0.
                case SettingEntry_ForceCryptshareAttachmentSizeMin:
                    lbSettingName.Content = LanguageDictionary.Current.Translate<string>(SettingEntry_ForceCryptshareAttachmentSizeMin, ContentString);
                    ToolTip = LanguageDictionary.Current.Translate<string>(SettingEntry_ForceCryptshareAttachmentSizeMin + "TT", ContentString);

                    checkBox.Visibility = Visibility.Visible;
                    numericStepper.Visibility = Visibility.Visible;

                    numericStepper.Minimum = 0;

                    Binding numericStepperForceCryptshareAttachmentSizeMinModel = new Binding("SettingsBindObj.ForceCryptshareAttachmentSizeMin")
                    {
                        Converter = new RangeToZeroConverter(),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    numericStepper.SetBinding(IntegerUpDown.ValueProperty, numericStepperForceCryptshareAttachmentSizeMinModel);

                    Binding checkBoxForceCryptshareAttachmentSizeMinModel = new Binding("SettingsBindObj.ForceCryptshareAttachmentSizeMinBool")
                    {
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    checkBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, checkBoxForceCryptshareAttachmentSizeMinModel);

                    Binding visibilityForceCryptshareAttachmentSizeMinModel = new Binding("SettingsBindObj.ForceCryptshareAttachmentSizeMinIsVisible")
                    {
                        Converter = new BoolToCollapsedConverter(),
                        Path = new PropertyPath("SettingsBindObj.ForceCryptshareAttachmentSizeMinIsVisible"),
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged 
                    };
                    SetBinding(VisibilityProperty, visibilityForceCryptshareAttachmentSizeMinModel);

                    Binding enabledForceCryptshareAttachmentSizeMinModel = new Binding("SettingsBindObj.ForceCryptshareAttachmentSizeMinIsEnabled")
                    { 
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    SetBinding(IsEnabledProperty, enabledForceCryptshareAttachmentSizeMinModel);
                    break;
                // This setting is display-only. The row is disabled, and only the value label is
                // bound. The case sets no label text and no tooltip.
                case SettingEntry_AllowSettingsFromPropertyFiles:
                    // Disabling the user control also disables every child, so nothing in this row
                    // can be edited or clicked.
                    IsEnabled = false;

                    Binding labelAllowSettingsFromPropertyFilesModel = new Binding("SettingsBindObj.AllowSettingsFromPropertyFiles")
                    {
                        Source = DataContext,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    lbSettingValue.SetBinding(ContentProperty, labelAllowSettingsFromPropertyFilesModel);
                    break;
            }
        }

        /// <summary>
        /// Attaches the change handlers on the first load. It then shows the unchecked-box warning
        /// when the row has that text and its check box is unchecked.
        /// </summary>
        private void settingsEntryUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (clickEventWasHooked == false)
            {
                // ValueChanged is attached only when the stepper field is present, and the hooked
                // flag is set in the same branch.
                if (numericStepper != null)                {
                    numericStepper.ValueChanged += NumericStepper_ValueChanged;
                    clickEventWasHooked = true;
                }
            
                // These handlers run the warning logic for every later check and uncheck,
                // including toggles made by clicking the setting name.
                checkBox.Checked += CheckBox_Checked;
                checkBox.Unchecked += CheckBox_Unchecked;            
            }

            // Only rows that hold a disable-warning text react to the initial check box state. For
            // example, the outgoing size limit row loaded with its box unchecked opens at height
            // 70 with that warning showing. An IsChecked of null does not equal false, so an
            // indeterminate box shows no warning.
            if (!(warningTextDisableCheckbox.Length == 0)) {
                    if (checkBox.IsChecked == false) { 
                        warningTextBox.Text = warningTextDisableCheckbox;
                        // Assigning the property resizes the row and reveals the text box
                        // immediately through OnSetWarningTextVisibility.
                        SetWarningTextVisibility = true;
                    }
            }
        }

        /// <summary>
        /// Unchecking shows the disable warning when one exists and replaces whatever warning text
        /// was on screen. Rows without that text simply hide the warning line.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!(warningTextDisableCheckbox.Length == 0)) {
                warningTextBox.Text = warningTextDisableCheckbox;
                SetWarningTextVisibility = true;
            }
            else SetWarningTextVisibility = false;
        }

        /// <summary>
        /// Checking re-runs the limit test. After an uncheck, the box holds the disable text, so
        /// CheckForLimits sees non-empty text. With limits "0" and "100", a value of 50 hides the
        /// warning and a value of 150 switches it to the out-of-range text. If either limit fails
        /// to parse, the disable warning stays visible.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckForLimits();
        }

        /// <summary>
        /// Every stepper change, whether typed or stepped, goes through the same limit test as
        /// checking the box.
        /// </summary>
        private void NumericStepper_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {            
            CheckForLimits();
        }

        /// <summary>
        /// The test runs only while the warning box already holds text and the stepper is shown.
        /// Rows that never receive a warning text fail the first condition, so nothing happens for
        /// them.
        /// </summary>
        private void CheckForLimits() {
            if (!string.IsNullOrEmpty(warningTextBox.Text) && numericStepper.Visibility == Visibility.Visible) {
                // The limits default to empty strings, and int.Parse throws FormatException on
                // them. A number too large for an int throws OverflowException. The empty catch
                // absorbs both, leaving the warning state exactly as it was.
                try
                {
                    // Both limits are parsed again on each call. The comparisons are strict, so a
                    // value equal to either limit counts as inside the range. With upper "100" and
                    // lower "1", a value of 0 fails the lower test. A null stepper value makes
                    // both lifted comparisons false, so the warning is hidden.
                    if (int.Parse(SetUpperLimit) < numericStepper.Value
                    || int.Parse(SetButtomLimit) > numericStepper.Value)
                    {
                        // The text is switched to the out-of-range message before showing it,
                        // because the box may still hold the disable-checkbox text.
                        warningTextBox.Text = warningTextLimitExceeds;
                        SetWarningTextVisibility = true;
                    }
                    else
                    {
                        // A value inside the range hides the warning, including a disable warning
                        // that was showing before the box was checked again.
                        SetWarningTextVisibility = false;
                    }
                }
                catch
                {

                }                
            }
        }

        /// <summary>
        /// Change callbacks registered for both limit properties. They do nothing, so a new limit
        /// has effect only at the next check box or stepper event.
        /// </summary>
        private static void OnSetUpperLimitWarning(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        private static void OnSetButtomLimitWarning(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The upper limit is stored as a string that defaults to empty and is parsed as an integer
        /// only inside CheckForLimits.
        /// </summary>
        public static readonly DependencyProperty SetUpperLimitWarningProperty =
        DependencyProperty.Register("SetUpperLimit", typeof(string), typeof(SettingEntry),
            new PropertyMetadata("", new PropertyChangedCallback(OnSetUpperLimitWarning)));

        /// <summary>
        /// The lower limit uses the same string form and empty default. The stepper value is
        /// compared with it using "&gt;", so a value equal to the limit passes.
        /// </summary>
        public static readonly DependencyProperty SetButtomLimitWarningProperty =
        DependencyProperty.Register("SetButtomLimit", typeof(string), typeof(SettingEntry),
            new PropertyMetadata("", new PropertyChangedCallback(OnSetButtomLimitWarning)));

        /// <summary>
        /// Applies the warning state to the layout: the row is 70 units tall with the warning
        /// visible and 35 with it collapsed. Every write to SetWarningTextVisibility ends up here.
        /// </summary>
        private void OnSetWarningTextVisibility(Boolean value) {
            if (value)
            {
                // The doubled height leaves room for the warning text under the normal row
                // content.
                settingsEntryUserControl.Height = 70;
                warningTextBox.Visibility = Visibility.Visible;
            }
            else {
                // Collapsed, rather than Hidden, so the text box takes no layout space in the
                // compact row.
                settingsEntryUserControl.Height = 35;
                warningTextBox.Visibility = Visibility.Collapsed;
            }            
        }

        /// <summary>
        /// A null assignment is stored as "", so the getter never returns null. CheckForLimits then
        /// meets an empty string, which int.Parse rejects, and the row is left unchanged.
        /// </summary>
        public string SetUpperLimit
        {
            get => (string)GetValue(SetUpperLimitWarningProperty);
            set => SetValue(SetUpperLimitWarningProperty, value ?? "");
        }

        /// <summary>
        /// Same null-to-empty rule as the upper limit, for the lower bound.
        /// </summary>
        public string SetButtomLimit
        {
            get => (string)GetValue(SetButtomLimitWarningProperty);
            set => SetValue(SetButtomLimitWarningProperty, value ?? "");
        }

        /// <summary>
        /// Reading this property also reapplies height and warning visibility from the stored flag,
        /// so even a read puts the layout back in line with the flag.
        /// </summary>
        public bool SetWarningTextVisibility
        {
            get
            {
                OnSetWarningTextVisibility(_SetWarningTextVisibility);
                return _SetWarningTextVisibility;
            }
            set
            {
                _SetWarningTextVisibility = value;
                // The flag is stored first so that the getter and the layout agree right after the
                // write.
                OnSetWarningTextVisibility(_SetWarningTextVisibility);
            }
        }

        /// <summary>
        /// Text for the out-of-range warning. Each change runs OnSetTextChangedForLimit, which
        /// pushes it into the handlers' cached field.
        /// </summary>
        public static readonly DependencyProperty SetWarningLimitsExceedsTextProperty =
        DependencyProperty.Register("SetWarningTextLimitExceeds", typeof(string), typeof(SettingEntry),
            new PropertyMetadata("", new PropertyChangedCallback(OnSetTextChangedForLimit)));

        public string SetWarningTextLimitExceeds
        {
            get => (string)GetValue(SetWarningLimitsExceedsTextProperty);
            set => SetValue(SetWarningLimitsExceedsTextProperty, value);
        }

        /// <summary>
        /// Text for the warning shown while the check box is unchecked. Each change runs
        /// OnSetTextChangedForCheckboxDisabling.
        /// </summary>
        public static readonly DependencyProperty SetWarningDisabledTextProperty =
        DependencyProperty.Register("SetWarningTextDisableCheckbox", typeof(string), typeof(SettingEntry),
            new PropertyMetadata("", new PropertyChangedCallback(OnSetTextChangedForCheckboxDisabling)));

        public string SetWarningTextDisableCheckbox
        {
            get => (string)GetValue(SetWarningDisabledTextProperty);
            set => SetValue(SetWarningDisabledTextProperty, value);
        }

        /// <summary>
        /// Writes the new text both into the visible warning box and into the field the handlers
        /// read. Because the box now holds text, the next check box or stepper event passes the
        /// non-empty test in CheckForLimits. The warning's visibility is not changed here.
        /// </summary>
        private static void OnSetTextChangedForLimit(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var settingEntry = d as SettingEntry;
            settingEntry.warningTextBox.Text = e.NewValue.ToString();
            settingEntry.warningTextLimitExceeds = e.NewValue.ToString();            
        }
        /// <summary>
        /// Does the same for the disable text. Whichever of the two properties was set last decides
        /// what the box shows until a handler replaces it.
        /// </summary>
        private static void OnSetTextChangedForCheckboxDisabling(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var settingEntry = d as SettingEntry;
            settingEntry.warningTextBox.Text = e.NewValue.ToString();
            settingEntry.warningTextDisableCheckbox = e.NewValue.ToString();
        }

        /// <summary>
        /// Clicking the setting name toggles the check box when the row has one. The toggle raises
        /// Checked or Unchecked, so it runs the same warning logic as clicking the box directly.
        /// </summary>
        private void lbSettingName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (checkBox.Visibility == Visibility.Visible)
            {
                // IsChecked is a nullable bool, so the lifted negation turns true into false and
                // false into true, and leaves null as null.
                checkBox.IsChecked = !checkBox.IsChecked;
            }
        }
    }
}
