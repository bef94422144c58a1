using OnboardMemoryManager.Components;

namespace OnboardMemoryManager.Models
{
    public class Action : ComboSelectDataItem
    {
        private int _id;
        public int ID
        {
            get => _id;
            set
            {
                if (value != _id)
                {
                    _id = value;
                    OnPropertyChanged("ID");
                }
            }
        }
        /// <summary>
        /// Title holds a resource key. The getter returns the localized string for that key, or the
        /// key itself when the resources have no such entry.
        /// </summary>
        public override string Title
        {
            get
            {
                return Properties.Resources.ResourceManager.GetString(base.Title) ?? base.Title;
            }
            set
            {
                base.Title = value;
            }
        }
    }
}
