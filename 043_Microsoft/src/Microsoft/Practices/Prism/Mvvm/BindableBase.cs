using System.ComponentModel;
using System.Linq.Expressions;
using Microsoft.Practices.Prism.ViewModel;

namespace Microsoft.Practices.Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Multicast event for property change notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks if a property already matches a desired value.  Sets the property and
        /// notifies listeners only when necessary.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="storage">Reference to a property with both getter and setter.</param>
        /// <param name="value">Desired value for the property.</param>
        /// <param name="propertyName">
        /// Name of the property used to notify listeners.  This value is optional.
        /// </param>
        /// <returns>True if the value was changed, false if the existing value matched the
        /// desired value.</returns>
        protected virtual bool SetProperty<T>(ref T storage, T value, string propertyName = null)
        {
            // object.Equals treats two nulls or two equal boxed values as a match, so an unchanged
            // value raises no event and returns false.
            if (object.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            // propertyName defaults to null, so callers must pass the name. A null name is raised
            // as-is, which WPF bindings read as "all properties changed".
            this.OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="propertyName">
        /// Name of the property used to notify listeners.
        /// </param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the check and the call cannot leave a null delegate to invoke.
            var eventHandler = this.PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <typeparam name="T">Type of the property that changed.</typeparam>
        /// <param name="propertyExpression">Expression tree representing the property that changed.</param>
        protected void OnPropertyChanged<T>(Expression<System.Func<T>> propertyExpression)
        {
            // Takes the name from a lambda such as () => this.Name, so a renamed property stays in
            // step with its notification.
            var propertyName = PropertySupport.ExtractPropertyName(propertyExpression);
            this.OnPropertyChanged(propertyName);
        }
    }
}
