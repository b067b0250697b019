/*
 * Decides where the user is before products are shown. On arrival it either locates the device
 * automatically or shows a geolocation popup. From that popup the user can grant permission and
 * locate by GPS, or tap a point on a map. A map tap is turned into a city through
 * GeolocationManager.GetPlacemark and held in ClickedPoint behind a confirm popup; confirming
 * makes it GeolocationManager.CurrentLocation. Each successful path ends with absolute navigation
 * to the products page, which Prism treats as a reset of the navigation stack.
 */
using TalveTia.Interfaces;
using TalveTia.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TalveTia.ViewModels
{
    public class LocateUserPageViewModel : ViewModelBase
    {
        public DelegateCommand<TalveTia.Utils.Location> MapClickedCommand { get; private set; }
        public DelegateCommand<string> ClosePopupCommand { get; private set; }
        public DelegateCommand AskPermissionCommand { get; private set; }
        public DelegateCommand SetLocationCommand { get; private set; }
        private IPageDialogService dialogService;

        /// <summary>
        /// Holds the point chosen on the map with City filled in. It is set only after a placemark
        /// with a locality was found, cleared when the confirm popup is closed, and copied into
        /// CurrentLocation by SetLocationCommand.
        /// </summary>
        private TalveTia.Utils.Location _clickedPoint;
        public TalveTia.Utils.Location ClickedPoint
        {
            get => _clickedPoint;
            set => SetProperty(ref _clickedPoint, value);
        }

        private bool _loading;
        public bool Loading
        {
            get => _loading;
            set => SetProperty(ref _loading, value);
        }

        private bool _isConfirmPopupVisible;
        public bool IsConfirmPopupVisible
        {
            get => _isConfirmPopupVisible;
            set
            {
                // Both popup flags copy their value into IsOverlayVisible and IsMenuOpen, so
                // hiding a popup also hides the overlay, whatever turned the overlay on.
                SetProperty(ref _isConfirmPopupVisible, value);
                IsOverlayVisible = value;
                IsMenuOpen = value;
            }
        }
        private bool _isGeolocationPopupVisible;
        public bool IsGeolocationPopupVisible
        {
            get => _isGeolocationPopupVisible;
            set
            {
                SetProperty(ref _isGeolocationPopupVisible, value);
                IsOverlayVisible = value;
                IsMenuOpen = value;
            }
        }

        public LocateUserPageViewModel(IGeolocationManager geolocationManager, INavigationService navigationService, IPageDialogService dialogService, IOpenSettings openSettings) : base(geolocationManager, navigationService)
        {
            this.dialogService = dialogService;
            // If permission is refused, nothing changes and the geolocation popup stays up. If it
            // is granted but no fix is found, the user may open the device settings and the popup
            // is shown again, so they can retry or pick on the map.
            AskPermissionCommand = new DelegateCommand(async () =>
            {
                var granted = await GeolocationManager.RequestPermission();
                if (granted)
                {
                    IsGeolocationPopupVisible = false;
                    Loading = true;
                    // Hiding the popup on the line above cleared the overlay, so it is raised
                    // again here to cover the loading state.
                    IsOverlayVisible = true;
                    await GeolocationManager.FindLocationAsync();
                    Loading = false;

                    // Success is judged by reading CurrentLocation after the search, not by a
                    // return value.
                    if (GeolocationManager.CurrentLocation != null)
                    {
                        IsOverlayVisible = false;
                        await NavigationService.NavigateAsync("/MainPage/NavigationPage/ProductsPage");
                    }
                    else
                    {
                        var openSettingsChoice = await dialogService.DisplayAlertAsync("ERRORE", "Impossibile ottenere la posizione. Controlla che il GPS sia attivo e riprova.", "APRI IMPOSTAZIONI", "CHIUDI");
                        if (openSettingsChoice)
                        {
                            openSettings.OpenSettings();
                        }
                        IsGeolocationPopupVisible = true;
                    }
                }
            });

            // A null point is ignored. If the placemark fails or has no locality, an alert is
            // shown and the overlay cleared, leaving ClickedPoint unchanged. Otherwise the
            // locality is upper-cased into point.City (for example Milano becomes MILANO) and the
            // confirm popup opens.
            MapClickedCommand = new DelegateCommand<TalveTia.Utils.Location>(async (point) =>
            {
                if (point == null)
                {
                    return;
                }

                Loading = true;
                IsOverlayVisible = true;
                // send location to api for city
                Xamarin.Essentials.Placemark placemark = await GeolocationManager.GetPlacemark(point.Latitude, point.Longitude);

                if (placemark == null)
                {
                    await dialogService.DisplayAlertAsync("ERRORE", "Impossibile calcolare la posizione. Verifica la tua connessione ad internet e riprova.", "CHIUDI");
                    IsOverlayVisible = false;
                    Loading = false;
                    return;
                }
                if (String.IsNullOrEmpty(placemark.Locality))
                {
                    await dialogService.DisplayAlertAsync("ERRORE", "Nessuna città individuata nel luogo indicato. Seleziona un altro luogo e riprova.", "CHIUDI");
                    IsOverlayVisible = false;
                    Loading = false;
                    return;
                }
                point.City = placemark.Locality.ToUpper();

                ClickedPoint = point;
                // Opening the confirm popup also sets the overlay, so the overlay stays visible
                // while Loading is cleared.
                IsConfirmPopupVisible = true;
                Loading = false;
            });

            // Popup names arrive as strings from the view; any other name does nothing. Closing
            // the confirm popup drops the chosen point.
            ClosePopupCommand = new DelegateCommand<string>((popupName) =>
            {
                switch (popupName)
                {
                    case "ConfirmPopup":
                        IsConfirmPopupVisible = false;
                        ClickedPoint = null;
                        break;
                    case "GeolocationPopup":
                        IsGeolocationPopupVisible = false;
                        break;
                }
            });

            // Confirms the map choice: the point, with its City, becomes the current location.
            // Hiding the geolocation popup also clears the overlay and menu flags before leaving
            // the page.
            SetLocationCommand = new DelegateCommand(() =>
            {
                GeolocationManager.CurrentLocation = ClickedPoint;
                IsGeolocationPopupVisible = false;
                NavigationService.NavigateAsync("/MainPage/NavigationPage/ProductsPage");
            });
        }

        /// <summary>
        /// Automatic location runs only when the auto-locate preference key is present and
        /// permission is already held. The key is removed at the end, so later visits show the
        /// popup unless the key is set again.
        /// </summary>
        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            var requestPerm = false;
            if (Preferences.ContainsKey(App.AUTO_LOCATE_KEY))
            {
                requestPerm = await GeolocationManager.HasPermission();
            }
            if (requestPerm)
            {
                Loading = true;
                IsOverlayVisible = true;
                // Awaiting the delay hands control back to the caller after Loading and the
                // overlay are raised, before the location search starts.
                await Task.Delay(100);
                await GeolocationManager.FindLocationAsync();
                Loading = false;

                if (GeolocationManager.CurrentLocation != null)
                {
                    IsOverlayVisible = false;
                    await NavigationService.NavigateAsync("/MainPage/NavigationPage/ProductsPage");
                }
                else
                {
                    IsGeolocationPopupVisible = true;
                }
            }
            else
            {
                IsGeolocationPopupVisible = true;
            }
            Preferences.Remove(App.AUTO_LOCATE_KEY);
        }

        protected override void NavigateToLocateAction()
        {
            // do nothing, you are already on this page
        }
    }
}
