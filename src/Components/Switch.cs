/*
 * A CheckBox subclass that takes its default look from a style keyed by its own type. It adds a
 * HasMixedState boolean, which is false by default.
 */
using System.Windows;
using System.Windows.Controls;

namespace OnboardMemoryManager.Components
{
  public class Switch : CheckBox
  {
    /// <summary>
    /// A plain dependency property with no change callback.
    /// </summary>
    public static readonly DependencyProperty HasMixedStateProperty =
      DependencyProperty.Register
      (
        "HasMixedState",
        typeof(bool),
        typeof(Switch),
        new PropertyMetadata(false)
      );

    static Switch()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(Switch), 
          new FrameworkPropertyMetadata(typeof(Switch)));
    }

    public bool HasMixedState
    {
      get { return (bool)GetValue(HasMixedStateProperty); }
      set { SetValue(HasMixedStateProperty, value); }
    }
  }
}
