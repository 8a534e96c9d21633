/*
 * Base for view models: raises change notifications for bindings and asks a window to close by
 * toggling a bindable flag.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace CyneTro.ViewModels
{
    class ViewModelBase : INotifyPropertyChanged
    {
        private bool? closeWindowFlag;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool? CloseWindowFlag
        {
            get => closeWindowFlag;

            set
            {
                closeWindowFlag = value;
                RaisePropertyChanged("CloseWindowFlag");
            }
        }

        /// <summary>
        /// Queued on the UI dispatcher at background priority; null or false becomes true and true
        /// becomes false, so every call changes the value and notifies.
        /// </summary>
        public virtual void CloseWindow() => Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => CloseWindowFlag = CloseWindowFlag == true ? !CloseWindowFlag : true));

        internal void RaisePropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
