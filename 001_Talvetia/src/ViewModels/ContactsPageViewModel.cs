/*
 * Holds fixed contact details for the contacts page and two commands that pass them to the
 * platform. One command opens an email draft addressed to EmailAddress with a preset subject. The
 * other opens the phone dialer with Phone. Both read the property values when they run, so
 * changing Phone or EmailAddress after construction changes what they use.
 */
using System;
using System.Collections.Generic;
using TalveTia.Interfaces;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;

namespace TalveTia.ViewModels
{
	public class ContactsPageViewModel : ViewModelBase
	{
		private string _address;
		public string Address
		{
			get => _address;
			set => SetProperty(ref _address, value);
		}

		private string _phone;
		public string Phone
		{
			get => _phone;
			set => SetProperty(ref _phone, value);
		}

		private string _emailAddress;
		public string EmailAddress
		{
			get => _emailAddress;
			set => SetProperty(ref _emailAddress, value);
		}

		private string _website;
		public string Website
		{
			get => _website;
			set => SetProperty(ref _website, value);
		}

		public DelegateCommand ContactEmailCommand { get; private set; }
		public DelegateCommand ContactPhoneCommand { get; private set; }

		public ContactsPageViewModel(IGeolocationManager geolocationManager, INavigationService navigationService, IAdManager adManager) : base(geolocationManager, navigationService, adManager)
		{
			Title = "CONTATTI";
			Address = "Via Esempio 1 - 00000 - Città (XX)";
			Phone = "+39 000 000 0000";

			EmailAddress = "staff@produttori.example";
			Website = "https://produttori.example";

			// Any exception from composing the email is swallowed, so the command ends without
			// showing an error.
			this.ContactEmailCommand = new DelegateCommand(async () =>
			{
				try
				{
					var message = new EmailMessage();
					message.To = new List<string> { EmailAddress };
					message.Subject = "Richiesta informazioni sul progetto TalveTia";
					await Email.ComposeAsync(message);
				}
				catch { }
				return;
			});

			// As with the email command, a failure to open the dialer is discarded.
			this.ContactPhoneCommand = new DelegateCommand(() =>
			{
				try
				{
					PhoneDialer.Open(Phone);
				}
				catch { }
				return;
			});
		}
	}
}
