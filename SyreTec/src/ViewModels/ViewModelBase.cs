/*
 * Base class for view models that implement INotifyPropertyChanged so that WPF bindings refresh.
 * Subclasses call OnPropertyChanged with the name of the property that changed.
 */
using System.ComponentModel;

namespace SyreTec.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
