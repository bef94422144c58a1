/*
 * Gives a TextBox a grey placeholder drawn on an adorner while the text is empty, and a cached
 * value that Escape restores. Setting a placeholder subscribes to visibility changes. While the
 * box is visible, those handlers create or reuse one PlaceholderAdorner and subscribe to text
 * changes to hide or show it. When the box is hidden they remove the adorner and unsubscribe. The
 * cache is filled from the binding source on each target update and from the box's own text on
 * focus loss. Escape writes the cache back into the text and clears keyboard focus.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace OnboardMemoryManager.Components
{
    public class BaseTextBox : TextBox
    {
        public static readonly DependencyProperty PlaceholderProperty
            = DependencyProperty.Register(nameof(Placeholder), typeof(string), typeof(BaseTextBox), new FrameworkPropertyMetadata(string.Empty, BaseTextBox.OnPlaceholderChanged));

        /// <summary>
        /// The text Escape puts back: the bound source value after a source-to-target transfer, or
        /// the box's own text when focus last left. It stays null until one of these happens.
        /// </summary>
        protected string CachedLastSetValue { get; set; } = null;

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }
        public BaseTextBox() : base()
        {
            // TargetUpdated is raised only for bindings that set NotifyOnTargetUpdated. Without
            // that, only focus loss fills the cache.
            TargetUpdated += BaseTextBox_TargetUpdated;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                (e.Source as TextBox).Text = CachedLastSetValue;
                // The text is restored before focus is cleared, so the cached value is what the
                // box holds as it loses focus.
                Keyboard.ClearFocus();
            }

            base.OnKeyUp(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Caching on focus loss means a later Escape returns to the text the user left, not to
            // the bound value.
            HandleUserInput(e.Source);

            base.OnLostFocus(e);
        }

        /// <summary>
        /// Virtual so derived boxes can change what counts as accepted input. Anything that is not
        /// a TextBox is ignored.
        /// </summary>
        protected virtual void HandleUserInput(object element)
        {
            var textbox = element as TextBox;

            if (textbox == null)
            {
                return;
            }

            var currentText = textbox.Text;

            if (currentText != CachedLastSetValue)
            {
                CachedLastSetValue = currentText;
            }
        }

        private static void OnPlaceholderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as BaseTextBox;

            if (element == null)
            {
                return;
            }

            // An empty placeholder wires no handlers, so no adorner is created, and one that an
            // earlier placeholder left is removed.
            if (string.IsNullOrEmpty(element.Placeholder))
            {
                RemoveAdorner(element);
                return;
            }

            // Removing before adding keeps a single subscription when the placeholder changes more
            // than once.
            element.IsVisibleChanged -= BaseTextBox_IsVisibleChanged;
            element.IsVisibleChanged += BaseTextBox_IsVisibleChanged;
            // IsVisibleChanged fires only on a change, so a box that is already visible gets its
            // adorner now. The handler does not read the empty event arguments.
            if (element.IsVisible)
            {
                BaseTextBox_IsVisibleChanged(element, default(DependencyPropertyChangedEventArgs));
            }
        }

        private static void BaseTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as BaseTextBox;
            if (element == null)
            {
                return;
            }

            if (element.IsVisible)
            {
                // With no adorner layer above the box, nothing is shown and TextChanged stays
                // unwired until the next visibility change.
                if (GetOrCreateAdorner(element, out var adorner))
                {
                    adorner.Visibility = element.Text.Length > 0 ? Visibility.Hidden : Visibility.Visible;
                    // Forces a redraw so a changed placeholder string or font is shown.
                    adorner.InvalidateVisual();
                    element.TextChanged -= BaseTextBox_TextChanged;
                    element.TextChanged += BaseTextBox_TextChanged;
                }
            }
            else
            {
                RemoveAdorner(element);
                // No text handler stays attached while the box is hidden, so a hidden box never
                // builds an adorner.
                element.TextChanged -= BaseTextBox_TextChanged;
            }
        }

        private static void BaseTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var element = sender as BaseTextBox;
            if (element == null)
            {
                return;
            }

            // This can also create the adorner if it is missing, for example after the layer
            // appeared.
            if (GetOrCreateAdorner(element, out var adorner))
            {
                adorner.Visibility = element.Text.Length > 0 ? Visibility.Hidden : Visibility.Visible;
            }
        }

        private void BaseTextBox_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            var expression = textBox.GetBindingExpression(TextBox.TextProperty);

            // Text that is not bound, or is bound to no data item, leaves the cache unchanged.
            if (expression == null)
            {
                return;
            }

            var dataItem = expression.DataItem;

            if (dataItem == null)
            {
                return;
            }

            var sourcePropertyName = expression.ResolvedSourcePropertyName;
            var resolvedSource = expression.ResolvedSource;
            // Reads the source property through the resolved source's type descriptor, which also
            // knows data-row columns and custom properties. A null value, or a property it does not
            // know such as an indexer, is cached as an empty string.
            var resolvedValue = TypeDescriptor.GetProperties(resolvedSource)[sourcePropertyName]?.GetValue(resolvedSource);
            // For example, a bound int 42 is cached as "42", which Escape then writes back as
            // text.
            CachedLastSetValue = resolvedValue?.ToString() ?? string.Empty;
        }

        private static bool GetOrCreateAdorner(BaseTextBox textBox, out PlaceholderAdorner adorner)
        {
            if (string.IsNullOrEmpty(textBox.Placeholder))
            {
                adorner = null;
                return false;
            }

            var adornerLayer = AdornerLayer.GetAdornerLayer(textBox);
            if (adornerLayer == null)
            {
                adorner = null;
                return false;
            }

            var adorners = adornerLayer.GetAdorners(textBox);
            // The first PlaceholderAdorner already on the box is reused, so repeated calls never
            // stack adorners.
            adorner = adorners?.OfType<PlaceholderAdorner>().FirstOrDefault();

            if (adorner == null)
            {
                adorner = new PlaceholderAdorner(textBox);
                adornerLayer.Add(adorner);
            }

            return true;
        }

        private static void RemoveAdorner(BaseTextBox textBox)
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(textBox);
            if (adornerLayer == null)
            {
                return;
            }

            var adorners = adornerLayer.GetAdorners(textBox);
            if (adorners == null)
            {
                return;
            }

            // Removes every PlaceholderAdorner on the box and leaves adorners of other types in
            // place.
            foreach (var adorner in adorners)
            {
                if (adorner is PlaceholderAdorner placeholderAdorner)
                {
                    adornerLayer.Remove(placeholderAdorner);
                }
            }
        }

        public class PlaceholderAdorner : Adorner
        {
            public PlaceholderAdorner(BaseTextBox textBox) : base(textBox)
            {
                // Clicks pass through the placeholder to the text box underneath.
                this.IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                // The cast holds because the only constructor takes a BaseTextBox.
                var textBox = (BaseTextBox)AdornedElement;
                var placeholder = textBox.Placeholder;

                if (string.IsNullOrEmpty(placeholder))
                {
                    return;
                }

                var formatted = new FormattedText(
                    placeholder,
                    CultureInfo.CurrentCulture,
                    textBox.FlowDirection,
                    new Typeface(textBox.FontFamily, textBox.FontStyle, textBox.FontWeight, textBox.FontStretch),
                    textBox.FontSize,
                    new SolidColorBrush(Color.FromRgb(0x66, 0x66, 0x66)));

                // The floor of 10 keeps the limits positive while the box is narrower than its
                // padding or not yet laid out.
                formatted.MaxTextWidth = Math.Max(textBox.ActualWidth - textBox.Padding.Left - textBox.Padding.Right, 10);
                formatted.MaxTextHeight = Math.Max(textBox.ActualHeight, 10);

                Point position = new Point(textBox.Padding.Left, textBox.Padding.Top);

                // Example: a content host at (3,2) and padding (4,1) put the text at (7,3). With a
                // host width of 100, the text width is capped at 93.
                if (textBox.Template.FindName("PART_ContentHost", textBox) is FrameworkElement content)
                {
                    //For TextBox
                    var transformToAncestor = content.TransformToAncestor(textBox);
                    Point contentPoint = transformToAncestor.Transform(new Point(0, 0));
                    position.X += contentPoint.X;
                    position.Y += contentPoint.Y;

                    formatted.MaxTextWidth = Math.Max(content.ActualWidth - position.X, 10);
                    formatted.MaxTextHeight = Math.Max(content.ActualHeight, 10);
                }

                drawingContext.DrawText(formatted, position);
            }
        }
    }
}
