using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace A5Model.Model
{
    /// <summary> Base of the model classes: property change notification; the event is not serialised with the model. </summary>
    [Serializable]
    public class BindableBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary> Raise PropertyChanged for the given property. </summary>
        protected void FirePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary> Set the field and raise PropertyChanged when the value changes. </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            this.FirePropertyChanged(propertyName);
            return true;
        }
    }
}
