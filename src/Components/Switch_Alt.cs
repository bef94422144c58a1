/*
 * A CheckBox subclass that takes its default look from a style keyed by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace OnboardMemoryManager.Components
{
  public class Switch_Alt : CheckBox
  {
    static Switch_Alt()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(Switch_Alt), 
          new FrameworkPropertyMetadata(typeof(Switch_Alt)));
    }
  }
}
