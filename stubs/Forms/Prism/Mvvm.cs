// Stand-in for Prism.Forms (Prism.Mvvm): BindableBase, and ViewModelLocator's autowire (Views.X -> ViewModels.XViewModel,
// built by the container with the view's own INavigationService).
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
            propertyChanged: (view, o, n) => { if ((bool?)n == true) Autowire(view); });

        public static bool? GetAutowireViewModel(BindableObject view) => (bool?)view.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject view, bool? value) => view.SetValue(AutowireViewModelProperty, value);

        private static void Autowire(BindableObject view)
        {
            var container = PrismContainer.Current;
            if (container == null) return;
            var t = view.GetType();
            // Only this naming convention is tried in this stub, and mappings registered with
            // Prism's ViewModelLocationProvider are not consulted.
            var vm = t.Assembly.GetType(t.FullName.Replace(".Views.", ".ViewModels.") + (t.Name.EndsWith("View") ? "Model" : "ViewModel"));
            if (vm != null) view.BindingContext = container.ResolveFor(vm, view as Element);
        }
    }
}
