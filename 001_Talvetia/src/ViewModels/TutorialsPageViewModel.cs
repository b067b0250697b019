/*
 * Tutorial screen whose one command records that the tutorial was seen, then opens either the
 * location page or the product list.
 */
using System;
using TalveTia.Interfaces;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;

namespace TalveTia.ViewModels
{
    public class TutorialsPageViewModel : ViewModelBase
    {
        public DelegateCommand NavigateCommand { get; private set; }

        public TutorialsPageViewModel(IGeolocationManager geolocationManager, INavigationService navigationService) : base(geolocationManager, navigationService)
        {
            NavigateCommand = new DelegateCommand(
                async () => 
                {
                    // Xamarin.Essentials preferences persist, so the flag survives app restarts.
                    Preferences.Set(App.SKIP_TUTORIAL_KEY, true);
                    // Without a known location the user goes to the location page first. The
                    // leading slash makes both targets absolute, which replaces the navigation
                    // stack.
                    if (GeolocationManager.CurrentLocation == null)
                        await NavigationService.NavigateAsync("/LocateUserPage");
                    else
                        await navigationService.NavigateAsync("/MainPage/NavigationPage/ProductsPage");
                });    
        }
    }
}
