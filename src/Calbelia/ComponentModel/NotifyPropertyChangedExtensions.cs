using System.ComponentModel;

namespace Calbelia.ComponentModel
{
    /// <summary>
    /// Lets code holding only an INotifyPropertyChanged reference raise change notifications,
    /// provided the object derives from ObservableObject.
    /// </summary>
    public static class NotifyPropertyChangedExtensions
    {
        public static void OnPropertyChanged(this INotifyPropertyChanged observableObject, PropertyChangedEventArgs e)
        {
            // Any implementation other than ObservableObject fails here rather than silently
            // dropping the notification.
            if (observableObject is ObservableObject)
            {
                (observableObject as ObservableObject).OnPropertyChanged(e);
            }
            else
            {
                // Only ObservableObject exposes OnPropertyChanged(); other types cannot use this extension.
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Raises one notification per name, in the order given.
        /// </summary>
        public static void OnPropertyChanged(this INotifyPropertyChanged observableObject, params string[] propertyNames)
        {
            if (observableObject is ObservableObject)
            {
                (observableObject as ObservableObject).OnPropertyChanged(propertyNames);
            }
            else
            {
                // Only ObservableObject exposes OnPropertyChanged(); other types cannot use this extension.
                throw new System.NotSupportedException();
            }
        }
    }
}
