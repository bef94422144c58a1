/*
 * Edits a colour in HSV through three parts: a vertical hue bar, a saturation/value pad and a bar
 * showing the result. Dragging the hue bar replaces the hue and keeps the current saturation and
 * value. Dragging the pad sets saturation and value under the hue last chosen. Each drag writes
 * SelectedColor and moves its own stylus. A colour set from outside, through the setter or a
 * binding, repositions both styluses and resets the remembered hue. Mouse capture during drags
 * keeps moves arriving and stops the property callback from fighting the drag.
 */
using OnboardMemoryManager.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace OnboardMemoryManager.Components
{
    public partial class ColorPicker : UserControl
    {
        public static DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color), typeof(ColorPicker),
            new PropertyMetadata(onSelectedColorPropertyChanged));

        /// <summary>
        /// Kept so hue drags can sample the same stops the bar displays.
        /// </summary>
        private LinearGradientBrush _linearGradientBrush;
        /// <summary>
        /// The hue the pad drags use. A grey or black colour carries no hue, so reading the hue
        /// back from SelectedColor would lose the user's choice.
        /// </summary>
        private int _lastSelectedHue;

        public ColorPicker()
        {
            InitializeComponent();

            Loaded += OnColorPickerLoaded;
        }

        private void OnColorPickerLoaded(object sender, RoutedEventArgs e)
        {
            // Stylus positions depend on ActualWidth and ActualHeight, which are zero before
            // layout, so they are set again on load.
            AddColorSelectorGradient();

            setStylus(SelectedColor);
            setSelectedColor(SelectedColor);
            setPicker(SelectedColor);
            _lastSelectedHue = ColorHelpers.ColortoHSV(SelectedColor).H;
        }

        private void AddColorSelectorGradient()
        {
            // Create the gradient brush
            _linearGradientBrush = new LinearGradientBrush();
            _linearGradientBrush.StartPoint = new Point(0.5, 0);
            _linearGradientBrush.EndPoint = new Point(0.5, 1);

            // Red repeats at both ends so the bar wraps round the hue circle. Hue drags are
            // clamped to the outer stops, 0.02 and 0.975.
            _linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb((byte)255, (byte)255, (byte)0, (byte)0), 0.02));    //Red
            _linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb((byte)255, (byte)255, (byte)255, (byte)0), 0.167));  //Yellow
            _linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb((byte)255, (byte)0, (byte)255, (byte)0), 0.334));    //Green
            _linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb((byte)255, (byte)0, (byte)255, (byte)255), 0.501));  //Cyan
            _linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb((byte)255, (byte)0, (byte)0, (byte)255), 0.668));    //Blue
            _linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb((byte)255, (byte)255, (byte)0, (byte)255), 0.835));  //Magenta
            _linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb((byte)255, (byte)255, (byte)0, (byte)0), 0.975));    //Red
            colorSelector.Background = _linearGradientBrush;
        }

        private void ColorSelectorUnit_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(ColorSelectorUnit);
                double height = ColorSelectorUnit.ActualHeight;
                double relativePosition = MathHelpers.Clamp(position.Y, 0, height) / height;
                // Example: a pointer at 100 of a 200 pixel bar gives 0.5, next to the cyan stop. A
                // pointer above the bar gives 0, raised to 0.02.
                relativePosition = MathHelpers.Clamp(relativePosition, 0.02, 0.975);

                Color relativeColor = ColorHelpers.GetRelativeColor(_linearGradientBrush.GradientStops, relativePosition);

                // Only the hue changes, so the pad stylus stays where it is and setPicker is not
                // needed.
                ColorHelpers.HSV currentColorHSV = ColorHelpers.ColortoHSV(SelectedColor);
                int hue = ColorHelpers.ColortoHSV(relativeColor).H;
                currentColorHSV.H = hue;
                _lastSelectedHue = hue;
                Color selectedColor = ColorHelpers.HSVtoColor(currentColorHSV);

                // The property callback returns early while this element holds capture, so it does
                // not reposition the styluses mid-drag.
                setSelectedColor(selectedColor);
                setStylus(selectedColor);
            }
        }

        private void ColorSelectorUnit_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement thisElement = sender as UIElement;

            // Capture keeps MouseMove coming while the pointer leaves the element. The drag
            // handlers clamp those positions back inside.
            thisElement.CaptureMouse();
        }


        private void ColorSelectorUnit_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UIElement thisElement = sender as UIElement;

            thisElement.ReleaseMouseCapture();
        }

        private void ColorPickerUnit_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(ColorPickerUnit);
                double width = ColorPickerUnit.ActualWidth;
                double height = ColorPickerUnit.ActualHeight;
                double relativeX = MathHelpers.Clamp(position.X, 0, width) / width;
                // Example: a pointer at (150,0) on a 200 by 100 pad gives saturation 0.75 and
                // value 1, because the top of the pad is brightest.
                double relativeY = MathHelpers.Clamp(position.Y, 0, height) / height;

                ColorHelpers.HSV currentColorHSV = new ColorHelpers.HSV();
                currentColorHSV.H = _lastSelectedHue;
                currentColorHSV.S = (float)relativeX;
                currentColorHSV.V = 1.0f - (float)relativeY;

                Color selectedColor = ColorHelpers.HSVtoColor(currentColorHSV);

                setSelectedColor(selectedColor);

                // Offset by 8 pixels on each axis, the same offset setPicker uses for this stylus.
                PickerStylus.Margin = new Thickness((relativeX * width) - 8, (relativeY * height) - 8, 0, 0);
            }
        }


        private void ColorPickerUnit_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement thisElement = sender as UIElement;

            thisElement.CaptureMouse();
        }


        private void ColorPickerUnit_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UIElement thisElement = sender as UIElement;

            thisElement.ReleaseMouseCapture();
        }

        /// <summary>
        /// The setter would find the new value already stored and do nothing, so a colour set
        /// through a binding moves the bar, stylus and picker here. While the mouse handlers hold
        /// the capture they place these themselves and keep their own hue.
        /// </summary>
        private static void onSelectedColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = d as ColorPicker;
            var color = (Color)e.NewValue;

            // A drag in progress owns the styluses and the hue, so updates raised by its own
            // writes are ignored here.
            if (instance.IsMouseCaptureWithin) return;

            instance.setSelectedColor(color);
            instance.setStylus(color);
            instance.setPicker(color);
            instance._lastSelectedHue = ColorHelpers.ColortoHSV(color).H;
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set
            {
                // An equal colour is skipped. A different one repositions everything and resets
                // the remembered hue to the hue of the new colour.
                if (value != SelectedColor)
                {
                    setSelectedColor(value);
                    setStylus(value);
                    setPicker(value);

                    _lastSelectedHue = ColorHelpers.ColortoHSV(value).H;
                }

            }
        }

        /// <summary>
        /// Sets the <see cref="SelectedColor"/> as well as the value of the Color bar
        /// </summary>
        /// <param name="value">The value to be set</param>
        private void setSelectedColor(Color value)
        {
            SetValue(SelectedColorProperty, value);
            ColorBarUnit.Background = new SolidColorBrush(value);
        }

        private void setStylus(Color value)
        {
            double levelHeight = ColorSelectorUnit.ActualHeight;

            int hue = ColorHelpers.ColortoHSV(value).H;
            // Example: hue 180 on a 200 pixel bar puts the stylus at 100, so its top margin is 96.
            double stylusPosition = (hue / 360.0f) * levelHeight;

            stylus.Margin = new Thickness(0, stylusPosition - 4, 0, 0);

            // The pad's backdrop takes the pure hue at full saturation and value.
            Color baseColor = ColorHelpers.HSVtoColor(new ColorHelpers.HSV(hue, 1, 1));

            BaseColor.Background = new SolidColorBrush(baseColor);
        }

        private void setPicker(Color value)
        {
            double width = ColorPickerUnit.ActualWidth;
            double height = ColorPickerUnit.ActualHeight;

            ColorHelpers.HSV currentColorHSV = ColorHelpers.ColortoHSV(value);

            // Saturation maps left to right and value maps bottom to top, the inverse of the pad
            // drag mapping.
            PickerStylus.Margin = new Thickness((currentColorHSV.S * width) - 8, ((1 - currentColorHSV.V) * height) - 8, 0, 0);
        }
    }
}
