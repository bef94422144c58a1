/*
 * Shows a notification with an icon, title and text, and can spin the icon. Each dependency
 * property's change callback writes the new value back through its CLR setter, so values set by
 * XAML, bindings or styles get the same side effects as code: the Icon setter loads the image, and
 * the IconAnimation setter starts or stops a DispatcherTimer. The timer exists only between Loaded
 * and Unloaded. On each tick, animationCycleTick steps a phase between 0 and 1 and turns it into a
 * RotateTransform on the icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace OnboardMemoryManager.Components
{
    /// <summary>
    /// Interaction logic for Notification.xaml
    /// </summary>
    public partial class Notification : UserControl
    {
        /// <summary>
        /// No default is given, so IconAnimation starts as NONE, the enum's zero value, and Loaded
        /// does not start the timer until another value is set. Icon likewise starts as null.
        /// </summary>
        public static DependencyProperty IconAnimationProperty = DependencyProperty.Register("IconAnimation", typeof(ICON_ANIMATIONS), typeof(Notification), new PropertyMetadata(onIconAnimationPropertyChanged));
        public static DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(Uri), typeof(Notification), new PropertyMetadata(onIconPropertyChanged));

        /// <summary>
        /// The callbacks and setters for these two only store the element; nothing in this class
        /// places it in the visual tree.
        /// </summary>
        public static DependencyProperty ContentBeforeProperty = DependencyProperty.Register("ContentBefore", typeof(FrameworkElement), typeof(Notification), new PropertyMetadata(onContentBeforePropertyChanged));
        public static DependencyProperty ContentAfterProperty = DependencyProperty.Register("ContentAfter", typeof(FrameworkElement), typeof(Notification), new PropertyMetadata(onContentAfterPropertyChanged));

        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(String), typeof(Notification), new PropertyMetadata("", onTitlePropertyChanged));
        /// <summary>
        /// A default brush given in metadata is one object, shared by every Notification that has
        /// no value of its own.
        /// </summary>
        public static DependencyProperty TitleForegroundProperty = DependencyProperty.Register("TitleForeground", typeof(Brush), typeof(Notification), new PropertyMetadata(new SolidColorBrush(System.Windows.Media.Colors.White), onTitleForegroundPropertyChanged));

        public static DependencyProperty TextContentProperty = DependencyProperty.Register("TextContent", typeof(String), typeof(Notification), new PropertyMetadata("", onTextContentPropertyChanged));
        public static DependencyProperty TextForegroundProperty = DependencyProperty.Register("TextForeground", typeof(Brush), typeof(Notification), new PropertyMetadata(new SolidColorBrush(System.Windows.Media.Colors.White), onTextForegroundPropertyChanged));

        /// <summary>
        /// How the icon animation cycles back and forward
        /// </summary>
        public enum ICON_ANIMATIONS
        {
            NONE,
            ROTATE,
            JAZZYROTATE
        }

        /// <summary>
        /// Created in Loaded and dropped in Unloaded, so while the control is not loaded it is null
        /// and IconAnimation changes are only stored.
        /// </summary>
        DispatcherTimer _animationCycleTimer = null;
        /// <summary>
        /// The phase runs from 0 to 1 in steps of 0.025, one step per tick. oscillationValue and
        /// oscillationDirection keep their values across Unloaded and Loaded, since neither handler
        /// resets them.
        /// </summary>
        const float osciallationMax = 1.0f;
        const float osciallationMin = 0.0f;
        const float osciallationStep = 0.025f;
        float oscillationDirection = 1.0f;
        float oscillationValue = 0.0f;

        public Notification()
        {
            InitializeComponent();
            Loaded += OnNotificationLoaded;
            Unloaded += OnNotificationUnloaded;
        }

        private void OnNotificationLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // A 33 ms interval gives about 30 ticks a second, so a full turn of 40 steps takes
            // roughly 1.3 s.
            _animationCycleTimer = new DispatcherTimer(DispatcherPriority.Render, System.Windows.Application.Current.Dispatcher);
            _animationCycleTimer.Tick += animationCycleTick;
            _animationCycleTimer.Interval = new TimeSpan(0, 0, 0, 0, 33);

            if (IconAnimation != ICON_ANIMATIONS.NONE)
            {
                _animationCycleTimer.Start();
            }

            // Loaded can fire more than once, and each time it builds a new timer and sets this
            // binding again. FindAncestor at level 1 resolves to the nearest Notification above
            // the text block.
            Binding textBinding = new Binding("TextContent");
            textBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Notification), 1);
            TextContentControl.SetBinding(TextBlock.TextProperty, textBinding);
        }

        private void OnNotificationUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // A started timer is held by the dispatcher and would keep ticking. Loaded makes a new
            // one; the icon is put upright now, since the setter cannot while the timer is null.
            _animationCycleTimer?.Stop();
            _animationCycleTimer = null;
            IconControl.RenderTransform = null;
        }

        /// <summary>
        /// When the value is set from code, the setter's side effects run twice: once inside this
        /// callback and once after the outer SetValue returns. Writing the same value back raises
        /// no further change, so the round trip stops there.
        /// </summary>
        private static void onIconAnimationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Notification).IconAnimation = (ICON_ANIMATIONS)e.NewValue;
        }
        public ICON_ANIMATIONS IconAnimation
        {
            get => (ICON_ANIMATIONS)GetValue(IconAnimationProperty);
            set
            {
                SetValue(IconAnimationProperty, value);

                // While not loaded the timer is null, so the value is stored and the check in
                // Loaded starts the timer.
                if (_animationCycleTimer != null)
                {
                    // Stopping alone would leave the icon frozen at its last angle; clearing the
                    // transform shows it upright again.
                    if (value == ICON_ANIMATIONS.NONE)
                    {
                        _animationCycleTimer.Stop();

                        Dispatcher.Invoke(() =>
                        {
                            IconControl.RenderTransform = null;
                        });
                    }
                    else
                    {
                        _animationCycleTimer.Start();
                    }
                }
            }
        }

        private void animationCycleTick(object sender, EventArgs e)
        {
            // The step is added before the bounds are checked. For both rotate modes, the phase
            // only rises and is reset to 0 once it reaches 1, so the tick that would show 1 shows
            // 0 instead. For any other value, the direction flips at each bound, so the phase
            // bounces between 0 and 1.
            oscillationValue += oscillationDirection * osciallationStep;

            switch (IconAnimation)
            {
                case ICON_ANIMATIONS.ROTATE:
                case ICON_ANIMATIONS.JAZZYROTATE:
                    if (oscillationValue >= osciallationMax)
                    {
                        oscillationValue = osciallationMin;
                    }

                    oscillationDirection = 1.0f;
                    break;
                default:
                    if (oscillationValue >= osciallationMax)
                    {
                        oscillationDirection = -1.0f;
                    }
                    else if (oscillationValue <= osciallationMin)
                    {
                        oscillationDirection = 1.0f;
                    }
                    break;
            }

            switch (IconAnimation)
            {
                case ICON_ANIMATIONS.JAZZYROTATE:
                case ICON_ANIMATIONS.ROTATE:
                    // ROTATE maps the phase linearly, so 0.5 gives 180 degrees. JAZZYROTATE adds a
                    // cosine swing to a half turn per cycle. At 0.25, |cos(0.25π)|·360 ≈ 254.6,
                    // plus 45, gives 299.6. At 0.5 the cosine is 0, giving 90. At 0 the result is
                    // 360 % 360 = 0, so both modes begin each cycle upright.
                    double angle = (IconAnimation == ICON_ANIMATIONS.JAZZYROTATE) ? ((Math.Abs(Math.Cos(oscillationValue * Math.PI)) * 360.0d + (oscillationValue * 180)) % 360.0d) : (oscillationValue * 360);
                    // The centre is read from ActualWidth and ActualHeight on every tick, so the
                    // icon keeps turning about its middle after a resize. Before layout both are
                    // 0, and it turns about its top-left corner.
                    IconControl.RenderTransform = new RotateTransform(angle, IconControl.ActualWidth / 2.0d, IconControl.ActualHeight / 2.0d);
                    break;
            }
        }

        private static void onIconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Notification).Icon = e.NewValue as Uri;
        }
        public Uri Icon
        {
            get => (Uri)GetValue(IconProperty);
            set
            {
                SetValue(IconProperty, value);

                // A null Uri is stored but leaves the previously loaded image on IconControl.
                if (value != null)
                {
                    // Each non-null value set through this setter creates a new BitmapImage, even
                    // if it points to the same image as before.
                    IconControl.Source = new BitmapImage(value);
                }
            }
        }

        private static void onContentBeforePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Notification).ContentBefore = e.NewValue as FrameworkElement;
        }
        public FrameworkElement ContentBefore
        {
            get => (FrameworkElement)GetValue(ContentBeforeProperty);
            set
            {
                SetValue(ContentBeforeProperty, value);
            }
        }

        private static void onContentAfterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Notification).ContentAfter = e.NewValue as FrameworkElement;
        }
        public FrameworkElement ContentAfter
        {
            get => (FrameworkElement)GetValue(ContentAfterProperty);
            set
            {
                SetValue(ContentAfterProperty, value);
            }
        }

        private static void onTitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Notification).Title = e.NewValue as string;
        }
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        private static void onTitleForegroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Notification).TitleForeground = e.NewValue as Brush;
        }
        public Brush TitleForeground
        {
            get => (Brush)GetValue(TitleForegroundProperty);
            set
            {
                SetValue(TitleForegroundProperty, value);
            }
        }

        private static void onTextContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Notification).TextContent = e.NewValue as string;
        }
        public string TextContent
        {
            get => (string)GetValue(TextContentProperty);
            set
            {
                SetValue(TextContentProperty, value);
            }
        }

        private static void onTextForegroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Notification).TextForeground = e.NewValue as Brush;
        }
        public Brush TextForeground
        {
            get => (Brush)GetValue(TextForegroundProperty);
            set
            {
                SetValue(TextForegroundProperty, value);
            }
        }
    }
}
