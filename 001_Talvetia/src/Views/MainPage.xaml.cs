/*
 * Publishes the page in application resources under "mdp", shows the menu beside the detail in
 * landscape and turns off the swipe gesture on iOS. A menu-button press runs an attached
 * OpenMenuCommand taken from the detail page, or from the current page of a detail NavigationPage
 * that lacks one.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        public event Action OnOverrideBurgerButton;
        public void TriggerOverrideBurgerButton()
        {
            OnOverrideBurgerButton?.Invoke();
        }
        public MainPage()
        {
            // Add throws on an existing key, so a newly built page first removes the previous
            // entry and replaces it.
            if (Application.Current.Resources.ContainsKey("mdp"))
            {
                Application.Current.Resources.Remove("mdp");
            }
            Application.Current.Resources.Add("mdp", this);

            InitializeComponent();
            MasterBehavior = MasterBehavior.SplitOnLandscape;
            if (Device.RuntimePlatform == Device.iOS)
            {
                IsGestureEnabled = false;
            }
        }

        public static readonly BindableProperty OpenMenuCommandProperty = BindableProperty.CreateAttached("OpenMenuCommand", typeof(ICommand), typeof(MainPage), null);

        public static ICommand GetOpenMenuCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(OpenMenuCommandProperty);
        }

        public static void SetOpenMenuCommand(BindableObject view, ICommand value)
        {
            view.SetValue(OpenMenuCommandProperty, value);
        }

        public void OnMenuButtonPressed()
        {
            if (Detail is NavigationPage navigationPage && GetOpenMenuCommand(navigationPage) == null)
            {
                GetOpenMenuCommand(navigationPage.CurrentPage)?.Execute(null);
            }
            GetOpenMenuCommand(Detail)?.Execute(null);
        }

    }
}
