// Stand-in for Prism.Forms (Prism.Services, Prism.Services.Dialogs, Prism.Behaviors): IPageDialogService, which asks
// the device (DeviceHost.ShowAlert) and returns the answer, and EventToCommandBehavior.
using System;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        /// <summary>
        /// Only these two alert calls exist in this stub, whereas Prism's service also offers
        /// action sheets and overloads that take a flow direction.
        /// </summary>
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);

        Task DisplayAlertAsync(string title, string message, string cancelButton);
    }

    public class PageDialogService : IPageDialogService
    {
        /// <summary>
        /// When no DeviceHost.Alert hook is set, the last button, cancelButton, counts as tapped,
        /// so this returns false, whereas a real alert waits for the user.
        /// </summary>
        public async Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) =>
            await DeviceHost.ShowAlert(title, message, acceptButton, cancelButton) == acceptButton;

        public Task DisplayAlertAsync(string title, string message, string cancelButton) => DeviceHost.ShowAlert(title, message, cancelButton);
    }
}

namespace Prism.Services.Dialogs
{
    // (The app only names this namespace.)
    public interface IDialogService { }
}

namespace Prism.Behaviors
{
    // Runs Command when the view raises the event named EventName (its args through EventArgsConverter); its
    // BindingContext follows the view it is attached to.
    public class EventToCommandBehavior : Behavior
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior),
            propertyChanged: (b, o, n) => ((EventToCommandBehavior)b).Hook((string)o));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsConverterProperty = BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior));
        private Delegate _handler;

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        public IValueConverter EventArgsConverter { get => (IValueConverter)GetValue(EventArgsConverterProperty); set => SetValue(EventArgsConverterProperty, value); }

        private BindableObject AssociatedObject { get; set; }

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnContextChanged;
            Hook(null);
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            Hook(EventName, false);
            bindable.BindingContextChanged -= OnContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnContextChanged(object sender, EventArgs e) => BindingContext = ((BindableObject)sender).BindingContext;

        private void Hook(string oldName, bool add = true)
        {
            var view = AssociatedObject;
            if (view == null) return;
            if (_handler != null && oldName != null) view.GetType().GetRuntimeEvent(oldName)?.RemoveEventHandler(view, _handler);
            _handler = null;
            var ev = add && EventName != null ? view.GetType().GetRuntimeEvent(EventName) : null;
            if (add && EventName != null && ev == null) throw new ArgumentException("EventToCommandBehavior: no event " + EventName + " on " + view.GetType());
            if (ev == null) return;
            _handler = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance).CreateDelegate(ev.EventHandlerType, this);
            ev.AddEventHandler(view, _handler);
        }

        private void OnEvent(object sender, EventArgs e)
        {
            // This stub has none of Prism's CommandParameter, EventArgsConverterParameter or
            // EventArgsParameterPath, so the command always gets the event args themselves or the
            // converter's result with a null parameter.
            var parameter = EventArgsConverter != null ? EventArgsConverter.Convert(e, typeof(object), null, CultureInfo.CurrentUICulture) : e;
            if (Command?.CanExecute(parameter) == true) Command.Execute(parameter);
        }
    }
}
