/*
 * Loads the event list on first navigation and exposes it with a menu toggle and a command that
 * opens a link. During the load the overlay is shown and IsBusy is set, which makes the menu
 * command do nothing. Events is fetched only while it is still null, so a later first navigation
 * reuses the list already loaded.
 */
using System.Collections.Generic;
using TalveTia.Interfaces;
using TalveTia.Models;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;

namespace TalveTia.ViewModels
{
	public class EventsPageViewModel : ViewModelBase
	{
		private List<Event> _events;
		public List<Event> Events
		{
			get => _events;
			set => SetProperty(ref _events, value);
		}

        protected IDataManager DataManager { get; private set; }

        public DelegateCommand OpenMenuCommand { get; private set; }

		public DelegateCommand<string> OpenUriCommand { get; private set; }

		public EventsPageViewModel(IGeolocationManager geolocationManager, IDataManager dataManager, IAdManager adManager, INavigationService navigationService) : base(geolocationManager, navigationService, adManager)
		{
			DataManager = dataManager;

			this.OpenMenuCommand = new DelegateCommand(() =>
			{
				if (IsBusy) return;

				IsOverlayVisible = !IsOverlayVisible;
				IsMenuOpen = !IsMenuOpen;
			});

			OpenUriCommand = new DelegateCommand<string>(s =>
			{
				// The string must be a valid absolute URI, because new Uri throws otherwise.
				Device.OpenUri(new System.Uri(s));
			});
		}

		public async override void OnFirstNavigation(INavigationParameters parameters)
		{
			base.OnFirstNavigation(parameters);

			IsOverlayVisible = true;
			IsMenuOpen = false;
			IsBusy = true;

			if (Events == null)
			{
				Events = await DataManager.GetEvents();
			}

			IsOverlayVisible = false;
			IsBusy = false;
		}
	}
}
