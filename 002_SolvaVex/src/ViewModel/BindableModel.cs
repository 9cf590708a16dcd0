using System.Collections.Generic;
using System.ComponentModel;

namespace SolvaVex.ViewModel
{
    /// <summary>
    /// Change notification shared by the panel models. As in ConsoleModel, a setter raises
    /// PropertyChanged only when the new value differs.
    /// </summary>
    public abstract class BindableModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and notifies; returns false when the value was already there.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
