/*
 * Backs the product detail page. On navigation it takes the Product passed under "xamlParam",
 * loads that product's Producer and then the product list, and exposes two tabs, one for the
 * product and one for the producer. ShownProducts narrows the inherited adapters to products from
 * the same producer. ShownProducers wraps the single producer in a list for list bindings. The
 * commands share the producer, open a social link, and toggle the producer's favourite flag,
 * saving it through DataManager. Analytics calls sit in their own try blocks, so a tracking
 * failure does not stop the command.
 */
using System.Collections.Generic;
using TalveTia.DataTemplates;
using TalveTia.Interfaces;
using TalveTia.Models;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using System.Linq;
using TalveTia.Utils;
using System;
using Plugin.GoogleAnalytics;

namespace TalveTia.ViewModels
{
	public class DetailPageViewModel : ProductsViewerViewModel
	{
		private Product _product;
		public Product Product
		{
			get => _product;
			set => SetProperty(ref _product, value);
		}

		private Producer _producer;
		public Producer Producer
		{
			get => _producer;
			set
			{
				SetProperty(ref _producer, value);
				// ShownProducers is derived from Producer, so the UI is told to re-read it
				// whenever the producer changes.
				RaisePropertyChanged(nameof(ShownProducers));
			}
		}

		public DelegateCommand ShareProducerCommand { get; private set; }

		public DelegateCommand<string> OpenSocialPageCommand { get; private set; }

		public DelegateCommand ToggleProducerFavorite { get; private set; }

		public List<Producer> ShownProducers
		{
			get
			{
				if (Producer != null) return new List<Producer>() { Producer };
				return null;
			}
		}

		private int _selectedTab;
		public new int SelectedTab
		{
			get => _selectedTab;
			set => SetProperty(ref _selectedTab, value);
		}

		public new List<string> Tabs { get; } = new List<string>() { "PRODOTTO", "PRODUTTORE" };

		/// <summary>
		/// This reads Product.ProducerId for each adapter, so Product must be set before it is
		/// evaluated. When Adapters is null it returns null.
		/// </summary>
		public override List<TemplateAdapter> ShownProducts => Adapters?.Where(adapter => adapter.Product.ProducerId == Product.ProducerId).ToList();

		public DetailPageViewModel(IGeolocationManager geolocationManager, IDataManager dataManger, IAdManager adManager, INavigationService navigationService, IPageDialogService dialogService) : base(geolocationManager, dataManger, adManager, navigationService, dialogService)
		{
			ShareProducerCommand = new DelegateCommand(async () =>
			{
				try { GoogleAnalytics.Current.Tracker.SendEvent("Producer", "Share", Producer.Name ?? "", Producer.IdLong); } catch { }
				await ShareManager.ShareProducer(Producer);
				return;
			});

			OpenSocialPageCommand = new DelegateCommand<string>(uri =>
			{
				try { GoogleAnalytics.Current.Tracker.SendEvent("Producer", "OpenSocial", Producer.Name ?? "", Producer.IdLong); } catch { }
				// Only absolute URIs are opened. A relative or malformed string is ignored without
				// error.
				if (Uri.TryCreate(uri, UriKind.Absolute, out Uri url))
				{
					Device.OpenUri(url);
				}
				return;
			});

			ToggleProducerFavorite = new DelegateCommand(() =>
			{
				Producer.IsPreferred = !Producer.IsPreferred;
				DataManager.SaveFavourites();
				try { GoogleAnalytics.Current.Tracker.SendEvent("Producer", Producer.IsPreferred ? "AddFavorite" : "RemoveFavorite", Producer.Name ?? "", Producer.IdLong); } catch { }
				return;
			});
		}

		public async override void OnNavigatingTo(INavigationParameters parameters)
		{
			base.OnNavigatingTo(parameters);

			// The detail is navigated from other pages through parameters

			if (parameters.TryGetValue("xamlParam", out object _param))
			{
				Product = _param as Product;
			}

			if (Product != null)
			{
				try
				{
					// If loading the producer or the products throws, the page navigates back
					// instead of showing a detail without data.
					Producer = await DataManager.GetProducer(Product.ProducerId, true);
					await LoadProducts(true);
				}
				catch
				{
					await NavigationService.GoBackAsync();
					return;
				}
			}

			SelectedTab = 0;

			try { GoogleAnalytics.Current.Tracker.SendEvent("Product", "Opened", Product.Name + " (" + Producer.Name + ")", Product.IdLong); } catch { }

			return;
		}
	}
}
