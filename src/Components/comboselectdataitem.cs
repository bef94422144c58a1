/*
 * A bindable entry for a combo list with a title, a foreground brush (white by default) and a
 * selectable flag. Each setter raises PropertyChanged only when the value actually changes.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace OnboardMemoryManager.Components
{
    public class ComboSelectDataItem:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string title;

        private Brush foreground = Brushes.White;
        private bool is_selectable = true;
        
        public ComboSelectDataItem()
        {

        }

        /// <summary>
        /// Items are equal when their titles match, whatever their colour or selectability. Lookups
        /// that use Equals or the hash code therefore match by title alone.
        /// </summary>
        public override bool Equals(object obj)
        {
            ComboSelectDataItem other = obj as ComboSelectDataItem;
            if (other == null)
            {
                return false;
            }
            return Title == other.Title;
        }

        public override int GetHashCode()
        {
            // A null title hashes to 0, so two untitled items are equal and share a hash.
            return Title?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Virtual, so an overriding Title also changes how Equals compares.
        /// </summary>
        public virtual string Title
        {
            get
            {
                return title;
            }
            set
            {
                if (value != title)
                {
                    title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public Brush Foreground
        {
            get
            {
                return foreground;
            }
            set
            {
                // Brushes are compared by reference, so a new brush of the same colour still
                // raises a change.
                if(value!= foreground)
                {
                    foreground = value;
                    OnPropertyChanged("Foreground");
                }
            }
        }

        public bool IsSelectable
        {
            get
            {
                return is_selectable;
            }
            set
            {
                if (value != is_selectable)
                {
                    is_selectable = value;
                    OnPropertyChanged("IsSelectable");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
