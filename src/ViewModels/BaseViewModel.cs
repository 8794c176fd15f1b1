/*
 * Base class for the view models. It supplies INotifyPropertyChanged and a shared IsBusy flag that
 * raises a change notification on every assignment.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZalriTix.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public  bool isbusy = false;
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsBusy
        {
            get => isbusy;
            set
            {
                isbusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
        /// <summary>
        /// CallerMemberName fills in the calling property's name, and the method does nothing when
        /// no handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
