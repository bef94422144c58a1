/*
 * Shows a battery state as an icon chosen from resources by key, plus a tooltip with the
 * percentage and charge direction. The level, charge state, percent and removed flag are
 * dependency properties. Each change re-picks the icon and rebuilds the tooltip, whether the value
 * arrives through the property setter or through a binding. The icon is also evaluated on load,
 * once resource lookup can reach the surrounding resources. An undefined or unlisted level
 * collapses the control instead of showing an icon.
 */
using OnboardMemoryManager.Controllers;
using OnboardMemoryManager.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OnboardMemoryManager.Components
{
    public class BatteryStatus : Image
    {
        static private string s_batteryEmptyIconPath = "svg_icon_battery_empty";
        static private string s_batteryAlmostEmptyIconPath = "svg_icon_battery_almost_empty";
        static private string s_batteryHalfIconPath = "svg_icon_battery_half";
        static private string s_batteryAlmostFullIconPath = "svg_icon_battery_almost_full";
        static private string s_batteryFullIconPath = "svg_icon_battery_full";
        static private string s_batteryChargingIconPath = "svg_icon_battery_charging";
        static private string s_batteryPoweredByPowerplayPath = "svg_icon_powerplay_powered";
        /// <summary>
        /// The last icon looked up. It is null when the key resolves to something that is not a
        /// DrawingImage, and then the image shows nothing.
        /// </summary>
        private DrawingImage _currentStatusImage = null;

        public BatteryStatus()
        {
            // Evaluation is repeated on load because resources defined higher in the tree can be
            // found only once the control is part of it.
            Loaded += onLoaded;
        }

        /// <summary>
        /// Order matters: UNDEFINED hides the control first, charging comes before a removed battery,
        /// and only then does the level pick an icon.
        /// </summary>
        private void EvaluateCurrentStatusImage()
        {
            if (BatteryLevel == Battery.BATTERY_LEVEL.UNDEFINED)
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            Visibility = Visibility.Visible;

            // Example: a charging battery with the removed flag also set shows the charging icon.
            if (ChargeState == Battery.CHARGE_STATE.CHARGING)
            {
                SetCurrentStatusImage(s_batteryChargingIconPath);
                return;
            }

            if (IsBatteryRemoved)
            {
                SetCurrentStatusImage(s_batteryPoweredByPowerplayPath);
                return;
            }

            switch (BatteryLevel)
            {
                case Battery.BATTERY_LEVEL.FULL:
                    SetCurrentStatusImage(s_batteryFullIconPath);
                    break;
                case Battery.BATTERY_LEVEL.HIGH:
                    SetCurrentStatusImage(s_batteryAlmostFullIconPath);
                    break;
                case Battery.BATTERY_LEVEL.MEDIUM:
                    SetCurrentStatusImage(s_batteryHalfIconPath);
                    break;
                case Battery.BATTERY_LEVEL.LOW:
                    SetCurrentStatusImage(s_batteryAlmostEmptyIconPath);
                    break;
                case Battery.BATTERY_LEVEL.EMPTY:
                    SetCurrentStatusImage(s_batteryEmptyIconPath);
                    break;
                // Any level not listed above hides the control, just as UNDEFINED does.
                default:
                    Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private void SetCurrentStatusImage(string iconPath)
        {
            // FindResource throws when the key is not found, so every key above must be defined in
            // reachable resources.
            _currentStatusImage = FindResource(iconPath) as DrawingImage;
            Source = _currentStatusImage;
        }

        /// <summary>
        /// A value set through a binding or style bypasses the setters, so every change of the four
        /// properties refreshes the icon and the tooltip here.
        /// </summary>
        private static void onStatusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BatteryStatus).EvaluateCurrentStatusImage();
            (d as BatteryStatus).setToolTip();
        }

        static public readonly DependencyProperty BatteryLevelProperty =
            DependencyProperty.Register("BatteryLevel", typeof(Battery.BATTERY_LEVEL), typeof(BatteryStatus), new PropertyMetadata(onStatusPropertyChanged));

        public Battery.BATTERY_LEVEL BatteryLevel
        {
            get { return (Battery.BATTERY_LEVEL)GetValue(BatteryLevelProperty); }
            set
            {
                // Equal values are skipped, and then the change callback does not run.
                if (BatteryLevel != value)
                {
                    SetValue(BatteryLevelProperty, value);

                    EvaluateCurrentStatusImage();
                }
            }
        }

        static public readonly DependencyProperty ChargeStateProperty =
            DependencyProperty.Register("ChargeState", typeof(Battery.CHARGE_STATE), typeof(BatteryStatus), new PropertyMetadata(onStatusPropertyChanged));

        public Battery.CHARGE_STATE ChargeState
        {
            get { return (Battery.CHARGE_STATE)GetValue(ChargeStateProperty); }
            set
            {
                if (ChargeState != value)
                {
                    SetValue(ChargeStateProperty, value);

                    EvaluateCurrentStatusImage();
                }

            }
        }

        static public readonly DependencyProperty PercentProperty =
            DependencyProperty.Register("Percent", typeof(int), typeof(BatteryStatus), new PropertyMetadata(onStatusPropertyChanged));

        public int Percent
        {
            get { return (int)GetValue(PercentProperty); }
            set
            {
                SetValue(PercentProperty, value);
                // The tooltip shows the percentage, which never affects the icon.
                setToolTip();
            }
        }

        static public readonly DependencyProperty IsBatteryRemovedProperty =
            DependencyProperty.Register("IsBatteryRemoved", typeof(bool), typeof(BatteryStatus), new PropertyMetadata(onStatusPropertyChanged));

        public bool IsBatteryRemoved
        {
            get { return (bool)GetValue(IsBatteryRemovedProperty); }
            set
            {
                SetValue(IsBatteryRemovedProperty, value);
                EvaluateCurrentStatusImage();
                setToolTip();
            }
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            // Smooths the vector icon when it is drawn at a size other than its native one.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
            EvaluateCurrentStatusImage();
        }

        private void setToolTip()
        {
            // When the battery is removed, the tooltip ignores the percent and charge state.
            if (IsBatteryRemoved)
            {
                ToolTip = Properties.Resources.Battery_Powered_Powerplay_Text;
            }
            else
            {
                ToolTip = string.Format(Properties.Resources.Battery_Status_Text, Percent, (ChargeState == Battery.CHARGE_STATE.CHARGING) ? Properties.Resources.Battery_Charging : Properties.Resources.Battery_Discharging);
            }
        }

    }
}
