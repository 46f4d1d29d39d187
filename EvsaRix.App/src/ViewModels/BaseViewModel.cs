/*
 * Abstract base for view models that tell bindings when a property changes and offer an async
 * setup hook. Derived classes route property setters through SetObservableProperty, which stores
 * the new value and notifies listeners only when the value really changed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using EvsaRix.Models.Enums;

namespace EvsaRix.App.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public INavigation Navigation { get; set; }

        /// <summary>
        /// By default this does nothing and returns a task that has already completed. Overrides
        /// receive whatever arguments the caller passes.
        /// </summary>
        internal virtual Task Initialize(params object[] args)
        {                
            return Task.FromResult(0);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetObservableProperty<T>(
            ref T field,
            T value,
            [CallerMemberName] string propertyName = "")
        {
            // When the values are equal it returns early, so an assignment that changes nothing
            // raises no notification.
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(propertyName);            
        }
    }
}
