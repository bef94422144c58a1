/*
 * Wraps an inner button from its XAML, exposing an image source as a dependency property and
 * forwarding Click subscriptions to that button.
 */
using System.Windows;
using System.Windows.Controls;

namespace OnboardMemoryManager.Components
{
    /// <summary>
    /// Interaction logic for MaskedButton.xaml
    /// </summary>
    public partial class MaskedButton : UserControl
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource",
            typeof(System.Windows.Media.ImageSource),
            typeof(MaskedButton)
        );

        public System.Windows.Media.ImageSource ImageSource
        {
            get { return (System.Windows.Media.ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Handlers are added to and removed from the inner button's Click, so the sender they
        /// receive is that button, not this control.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { button.Click += value; }
            remove { button.Click -= value; }
        }

        public MaskedButton()
        {
            InitializeComponent();
        }
    }
}
