/*
 * Base class for bindable objects. SetProperty stores a new value in the backing field and raises
 * PropertyChanged with the calling property's name, but only when default equality finds the value
 * changed; it returns whether it did.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Core.Helpers
{
    public abstract class PropertyChangedHelper : INotifyPropertyChanged
    {

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName)
        { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
        protected bool SetProperty<T>(ref T property, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(property, value)) return false;
            property = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
        #endregion

    }
}
