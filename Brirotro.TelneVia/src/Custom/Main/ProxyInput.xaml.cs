/*
 * A WPF control for picking no proxy, the system proxy or a defined proxy. It binds to the shared
 * settings singleton, checks the radio button matching the saved ProxyType, and keeps the live
 * choice in CurrentProxyType. The test button passes the chosen type plus the stored proxy URL,
 * port, user and password to ControllerServerIOStatic.SetProxyServerReachability. It then reruns
 * the text-changed handler of the URL input in the window that hosts the control.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Brirotro.TelneVia.Models.Main;
using System.Net.NetworkInformation;
using Brirotro.TelneVia.Controllers.Main;

namespace Brirotro.TelneVia.Custom.Main
{
    public partial class ProxyInput : UserControl
    {
        public ProxyInput()
        {
            InitializeComponent();
            // XAML bindings of this control read from and write to the same singleton the
            // code-behind uses.
            DataContext = PersistentDataModelUserSettings.Instance;

            // A ProxyType value outside these three leaves every radio button unchecked.
            if (PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyType == ProxyTypes.NoProxy)
            {
                rbNoProx.IsChecked = true;
            }
            else if (PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyType ==
                     ProxyTypes.DefinedProxy)
            {
                rbDefProx.IsChecked = true;
            }
            else if (PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyType ==
                     ProxyTypes.SystemProxy)
            {
                rbSysProx.IsChecked = true;
            }
            // The working choice starts equal to the saved ProxyType; only CurrentProxyType
            // changes as the user clicks, and ProxyType is not written anywhere here.
            PersistentDataModelUserSettings.Instance.GlobalUserSettings.CurrentProxyType =
                PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyType;
        }
        
        /// <summary>
        /// Maps whichever radio button is checked onto CurrentProxyType; the first checked button
        /// in the order none, system, defined wins.
        /// </summary>
        private void RadioBtnBox_Click(object sender, RoutedEventArgs e)
        {
            if (rbNoProx.IsChecked.Value)
            {
                PersistentDataModelUserSettings.Instance.GlobalUserSettings.CurrentProxyType = ProxyTypes.NoProxy;
            }
            else if (rbSysProx.IsChecked.Value)
            {
                PersistentDataModelUserSettings.Instance.GlobalUserSettings.CurrentProxyType = ProxyTypes.SystemProxy;
            }
            else if (rbDefProx.IsChecked.Value)
            {
                PersistentDataModelUserSettings.Instance.GlobalUserSettings.CurrentProxyType = ProxyTypes.DefinedProxy;
            }
        }
        /// <summary>
        /// Delegates to SetProxyConnection, passing sender on so the hosting window can be found
        /// from the clicked button.
        /// </summary>
        private void ConnectionTestButton_Click(object sender, RoutedEventArgs e)
        {
            SetProxyConnection(sender, e);
        }
        
        /// <summary>
        /// Sets CurrentProxyType again from the checked button before each reachability call, so
        /// the stored choice matches the one being tested.
        /// </summary>
        private void SetProxyConnection(object sender, RoutedEventArgs e)
        {
            if (rbNoProx.IsChecked.Value)
            {
                PersistentDataModelUserSettings.Instance.GlobalUserSettings.CurrentProxyType = ProxyTypes.NoProxy;
                // The three branches differ only in the proxy type; the same stored credentials
                // are always passed, and a null ProxyPort is passed as 0 through
                // GetValueOrDefault.
                ControllerServerIOStatic.SetProxyServerReachability(ProxyTypes.NoProxy,
                    PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyUrl,
                    PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyPort.GetValueOrDefault(),
                    PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyUser,
                    PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyPassword);
            }
            else if (rbSysProx.IsChecked.Value)
            {
                PersistentDataModelUserSettings.Instance.GlobalUserSettings.CurrentProxyType =
                    ProxyTypes.SystemProxy;
                ControllerServerIOStatic.SetProxyServerReachability(ProxyTypes.SystemProxy,
                    PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyUrl,
                    PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyPort.GetValueOrDefault(),
                    PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyUser,
                    PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyPassword);
            }
            else if (rbDefProx.IsChecked.Value)
            {
                PersistentDataModelUserSettings.Instance.GlobalUserSettings.CurrentProxyType =
                    ProxyTypes.DefinedProxy;
                ControllerServerIOStatic.SetProxyServerReachability(ProxyTypes.DefinedProxy,
                    PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyUrl,
                    PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyPort.GetValueOrDefault(),
                    PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyUser,
                    PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyPassword);
            }
            // Window.GetWindow walks up from the clicked control to the window hosting this user
            // control.
            var window = Window.GetWindow(sender as Control);
            
            // Only these two window types are handled: their urlInput text-changed handler runs
            // with null arguments once the proxy is set, and any other host gets no follow-up.
            if (window is Windows.WindowSettings)
            {
                (window as Windows.WindowSettings).urlInput.tbUrlInput_TextChanged(null, null);
            }
            else if (window is Windows.WindowConfigurationWizard)
            {
                (window as Windows.WindowConfigurationWizard).urlInput.tbUrlInput_TextChanged(null, null);
            }
        }
    }
}
