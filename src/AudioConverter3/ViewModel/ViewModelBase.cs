/*
 * Base for view models: raises PropertyChanged with the given name, and does nothing when no
 * handler is attached.
 */
using System.ComponentModel;

namespace AudioConverter3.ViewModel
{
    class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
