/*
 * Backs the main page with only the shared base behaviour, passing both services unchanged.
 */
using TalveTia.Interfaces;
using Prism.Commands;
using Prism.Navigation;

namespace TalveTia.ViewModels
{
    public class MainPageViewModel : ViewModelBase
    {
        public MainPageViewModel(IGeolocationManager geolocationManager, INavigationService navigationService) : base(geolocationManager, navigationService)
        {
        }
    }
}
