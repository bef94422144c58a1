/*
 * Shows an icon for a device's active connection. USB, Bluetooth and Lightspeed each map to a
 * resource key whose DrawingImage becomes the Image source. A disconnected or any other connection
 * type collapses the control. The icon is re-evaluated whenever ActiveConnectionType changes,
 * through the CLR setter or the dependency property callback. It is also re-evaluated once on
 * Loaded, which is when high-quality bitmap scaling is set.
 */
using OnboardMemoryManager.Components;
using OnboardMemoryManager.Helpers;
using OnboardMemoryManager.Models;
using OnboardMemoryManager.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static OnboardMemoryManager.Models.HIDDevice;

namespace OnboardMemoryManager.Components
{
    public class ConnectionStatus : Image
    {
        /// <summary>
        /// Resource keys looked up through FindResource in SetCurrentStatusImage; they must match
        /// resources reachable from this control's element tree or the application.
        /// </summary>
        private static string s_connectionUsb = "svg_icon_connection_usb";
        private static string s_connectionLightspeed = "svg_icon_connection_lightspeed";
        private static string s_connectionBluetooth = "svg_icon_connection_bluetooth";
        private DrawingImage _currentStatusImage;

        
        /// <summary>
        /// The change callback refreshes the icon for a value written straight through SetValue
        /// (XAML, binding), which bypasses the CLR setter.
        /// </summary>
        public static readonly DependencyProperty ActiveConnectionTypeProperty = DependencyProperty.Register("ActiveConnectionType", typeof(ConnectionType), typeof(ConnectionStatus),
            new PropertyMetadata((d, e) => (d as ConnectionStatus).EvaluateCurrentStatusImage()));

        public ConnectionStatus()
        {
            Loaded += onLoaded;
        }

        void EvaluateCurrentStatusImage()
        {
            if (ActiveConnectionType == ConnectionType.DISCONNECTED)
            {
                // Collapsed rather than Hidden, so the control takes no layout space while
                // disconnected; returning here skips any resource lookup.
                Visibility = Visibility.Collapsed;
                return;
            }

            Visibility = Visibility.Visible;
            switch (ActiveConnectionType)
            {
                case ConnectionType.USB:
                    SetCurrentStatusImage(s_connectionUsb);
                    break;
                case ConnectionType.BLUETOOTH:                
                    SetCurrentStatusImage(s_connectionBluetooth);
                    break;                                    
                case ConnectionType.LIGHTSPEED:
                    SetCurrentStatusImage(s_connectionLightspeed);
                    break;   
                // Any other enum value hides the control while leaving the previous Source in
                // place.
                default:
                    Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private void SetCurrentStatusImage(string iconPath)
        {
            // FindResource throws when the key is not found; a resource that is not a DrawingImage
            // yields null and clears the icon.
            _currentStatusImage = FindResource(iconPath) as DrawingImage;
            Source = _currentStatusImage;
        }

        // connection type
        public ConnectionType ActiveConnectionType
        {
            get { return (ConnectionType)GetValue(ActiveConnectionTypeProperty); }
            set
            {
                // Writing an equal value is skipped, so no refresh runs.
                if (ActiveConnectionType != value)
                {
                    SetValue(ActiveConnectionTypeProperty, value);
                    EvaluateCurrentStatusImage();
                }
            }
        }

        // When our control has been fully initialised
        private void onLoaded(object sender, RoutedEventArgs e)
        {
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);

            // Picks up the default value, which raises no change callback.
            EvaluateCurrentStatusImage();
        }
    }
}
