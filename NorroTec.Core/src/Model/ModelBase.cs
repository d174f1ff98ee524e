/*
 * Base class for models that notify bindings of property changes. Subclasses raise the event by
 * calling NotifyChange with a property name.
 */
using System.ComponentModel;

namespace NorroTec.Core.Model
{
    public abstract class ModelBase : INotifyPropertyChanged
    {
        // Declares the INotifyPropertyChanged event.
        public event PropertyChangedEventHandler PropertyChanged;

        // Raises the PropertyChanged event.
        public void NotifyChange(string propertyName)
        {
            // With no subscriber the event is null, so this check keeps the call from throwing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this,
                   new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
