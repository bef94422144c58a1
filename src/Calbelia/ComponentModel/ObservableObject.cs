using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

namespace Calbelia.ComponentModel
{
    /// <summary>
    /// Base for data objects; when the static Dispatcher is set, every notification is queued to
    /// that thread instead of raised on the caller's thread.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // Dispatcher on whose thread property change notifications are raised, if set
        public static Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Warns the developer if this object does not have
        /// a public property with the specified name. Calls to
        /// this method are only compiled in a Debug build.
        /// </summary>
        [Conditional("DEBUG")]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,
            // public property on this object.
            if (GetType().GetRuntimeProperty(propertyName) == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (ShouldThrowOnInvalidPropertyName)
                    throw new System.Exception(msg);
                else
                    Debug.Fail(msg);
            }
        }

        protected virtual bool ShouldThrowOnInvalidPropertyName
        {
            get { return false; }
        }

        protected virtual bool ShouldVerifyPropertyName
        {
            get { return true; }
        }

        /// <summary>
        /// Notifications are skipped entirely when nobody is subscribed, so no dispatcher work is
        /// queued for unobserved objects.
        /// </summary>
        internal protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (ShouldVerifyPropertyName)
                VerifyPropertyName(e.PropertyName);

            if (PropertyChanged != null)
            {
                // Read once into a local so a concurrent change to the static property cannot swap
                // dispatchers between the check and the call.
                var dispatcher = Dispatcher;
                if (dispatcher != null)
                {
                    // Force our subscribers to execute their callchain on the Dispatcher's thread
                    var propertyChangedCopy = (PropertyChangedEventHandler)this.PropertyChanged.Clone();
                    // Queued asynchronously, so the caller returns before handlers run and
                    // subscribers added after this point are not called for this change.
                    dispatcher.InvokeAsync(() => propertyChangedCopy(this, e));
                }
                else
                    PropertyChanged.Invoke(this, e);
            }
        }

        /// <summary>
        /// Empty names list raises nothing; each name goes through the single-event path, including
        /// verification and dispatching.
        /// </summary>
        internal protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            if (PropertyChanged != null)
            {
                foreach (var name in propertyNames)
                {
                    var e = new PropertyChangedEventArgs(name);
                    OnPropertyChanged(e);
                }
            }
        }
    }
}
