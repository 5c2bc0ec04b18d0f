/*
 * Shows a localized message box for a failed start or stop of the hosted network, logging the
 * exception first. InvalidCastException and COMException are shown as warnings about enabling or
 * disabling sharing. Any other exception is shown as an error about the hosted network itself,
 * with the application's first window passed as owner.
 */
using System;
using Atheros.Toolkit;
using Wcct.Infrastructure;
using System.Windows;
using System.Linq;
using System.Runtime.InteropServices;

namespace Wcct.SoftAP.Views
{
    public static class SoftAPMessageBox
    {
        public static void ShowStartError(Exception error)
        {
            Logging.Warn("ShowStartError -> {0}", error);
            string label = "SoftAP/SoftAPNavigationItemLabel";
            string errorInformation = null;
            MessageBoxImage image = MessageBoxImage.Error;
            // These two types are treated as sharing failures. In StartAsync the sharing step runs
            // only after the hosted network has started, so the box is a warning rather than an
            // error.
            if(error is InvalidCastException)
            {
                errorInformation = "SoftAP/SoftAPUnableEnableICS";
                image = MessageBoxImage.Warning;
            }
            else if(error is COMException)
            {
                errorInformation = "SoftAP/SoftAPUnableEnableICS";
                image = MessageBoxImage.Warning;
            }
            else
            {
                errorInformation = "SoftAP/SoftAPUnableStartSoftAp";
            }

            MessageBox.Show(Application.Current.Windows.Cast<Window>().FirstOrDefault(), ResourceManager.GetLocalizationString(errorInformation), ResourceManager.GetLocalizationString(label), MessageBoxButton.OK, image);
        }

        public static void ShowStopError(Exception error)
        {
            Logging.Warn("ShowStartError -> {0}", error);
            string label = "SoftAP/SoftAPNavigationItemLabel";
            string errorInformation = null;
            MessageBoxImage image = MessageBoxImage.Error;
            if (error is InvalidCastException) 
            {
                errorInformation = "SoftAP/SoftAPUnableDisableICS";
                image = MessageBoxImage.Warning;
            }
            else if (error is COMException)
            {
                errorInformation = "SoftAP/SoftAPUnableDisableICS";
                image = MessageBoxImage.Warning;
            }
            else
            {
                errorInformation = "SoftAP/SoftAPUnableStopSoftAp";
            }

            // Uses the same title key and owner as ShowStartError, with the disable-sharing and
            // stop message keys.
            MessageBox.Show(Application.Current.Windows.Cast<Window>().FirstOrDefault(), ResourceManager.GetLocalizationString(errorInformation), ResourceManager.GetLocalizationString(label), MessageBoxButton.OK, image);
        }
    }
}
