// Stand-in for AiForms.Effects: AddCommand (a tap on the view runs Command(CommandParameter); the device calls
// AddCommand.Tap), AlterColor and Floating (state only; the floating views take the page as their parent).
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace AiForms.Effects
{
    public static class AddCommand
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(AddCommand), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(AddCommand), null);
        /// <summary>
        /// EffectColor is only stored in this stub and nothing draws with it, whereas AiForms uses
        /// it to color the highlight shown when the view is tapped.
        /// </summary>
        public static readonly BindableProperty EffectColorProperty = BindableProperty.CreateAttached("EffectColor", typeof(Color), typeof(AddCommand), Color.Default);

        public static ICommand GetCommand(BindableObject view) => (ICommand)view.GetValue(CommandProperty);

        public static object GetCommandParameter(BindableObject view) => view.GetValue(CommandParameterProperty);

        public static void SetEffectColor(BindableObject view, Color value) => view.SetValue(EffectColorProperty, value);

        // The device: a tap on the view. Returns whether the view had a command to run.
        public static bool Tap(BindableObject view)
        {
            var command = GetCommand(view);
            var parameter = GetCommandParameter(view);
            if (command?.CanExecute(parameter) == true) command.Execute(parameter);
            return command != null;
        }
    }

    public static class AlterColor
    {
        public static readonly BindableProperty OnProperty = BindableProperty.CreateAttached("On", typeof(bool), typeof(AlterColor), false);
        public static readonly BindableProperty AccentProperty = BindableProperty.CreateAttached("Accent", typeof(Color), typeof(AlterColor), Color.Default);
    }

    public static class Floating
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.CreateAttached("Content", typeof(FloatingLayout), typeof(Floating), null,
            propertyChanged: (page, o, n) =>
            {
                if (!(n is FloatingLayout layout)) return;
                foreach (var view in layout) view.Parent = (Element)page;
                layout.CollectionChanged += (s, e) =>
                {
                    foreach (FloatingView view in e.NewItems ?? new FloatingView[0]) view.Parent = (Element)page;
                };
            });
    }

    public class FloatingLayout : ObservableCollection<FloatingView> { }

    public class FloatingView : ContentView
    {
        public LayoutAlignment VerticalLayoutAlignment { get; set; }

        public LayoutAlignment HorizontalLayoutAlignment { get; set; }
    }
}
