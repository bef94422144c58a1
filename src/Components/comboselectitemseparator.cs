/*
 * An entry that cannot be selected. Each separator equals every other separator whatever its
 * title, so equality lookups treat all separators as one.
 */
namespace OnboardMemoryManager.Components
{
    public class ComboSelectItemSeparator : ComboSelectDataItem
    {
        public ComboSelectItemSeparator() : base()
        {
            IsSelectable = false;
        }

        public override bool Equals(object obj)
        {
            if(obj is ComboSelectItemSeparator)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Equal separators share one hash code.
            return 0;
        }
    }
}
