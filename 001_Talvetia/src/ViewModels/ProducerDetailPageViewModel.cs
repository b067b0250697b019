/*
 * Shows one producer and its products. On navigation, the producer id passed as xamlParam is
 * loaded through DataManager, then the inherited products are loaded and filtered down to that
 * producer. Commands share the producer, open its social links and toggle its favourite flag,
 * saving favourites through DataManager. An analytics event is sent on each navigation, and any
 * tracker error is swallowed.
 */
using FFImageLoading;
using TalveTia.DataTemplates;
using TalveTia.Interfaces;
using TalveTia.Models;
using TalveTia.Utils;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TalveTia.ViewModels
{
    public class ProducerDetailPageViewModel : ProductsViewerViewModel
    {
        private Producer _producer;

        public DelegateCommand ShareProducerCommand { get; private set; }
        public DelegateCommand<string> OpenSocialPageCommand { get; private set; }
        public DelegateCommand ToggleProducerFavorite { get; private set; }

        public Producer Producer
        {
            get => _producer;
            set
            {
                SetProperty(ref _producer, value);
                // ShownProducers is derived from Producer, so its change is raised along with it.
                RaisePropertyChanged(nameof(ShownProducers));
            }
        }

        public List<Producer> ShownProducers
        {
            get
            {
                // Wraps the producer in a one-item list for views that bind to producer lists;
                // gives null, not an empty list, while no producer is set.
                return Producer == null ? null : new List<Producer>() { Producer };
            }
        }

        public override List<TemplateAdapter> ShownProducts
        {
            get
            {
                // Keeps only adapters whose product's ProducerId equals the current producer's Id;
                // the result is null while Adapters is null.
                return Adapters?.Where((adapter) => adapter.Product.ProducerId == Producer.Id)?.ToList();
            }
        }

        public ProducerDetailPageViewModel(IGeolocationManager geolocationManager, IDataManager dataManger, IAdManager adManager, INavigationService navigationService, IPageDialogService dialogService) : base(geolocationManager, dataManger, adManager, navigationService, dialogService)
        {
            ShareProducerCommand = new DelegateCommand(async () =>
            {
                await ShareManager.ShareProducer(Producer);
            });
            OpenSocialPageCommand = new DelegateCommand<string>((string uri) =>
            {
                // Only absolute URIs are opened; relative, empty or null strings are ignored
                // without any feedback.
                if (Uri.TryCreate(uri, UriKind.Absolute, out var uriObj))
                {
                    Device.OpenUri(uriObj);
                }
            });
            ToggleProducerFavorite = new DelegateCommand(() =>
            {
                // Flips the flag in place on the loaded producer, then saves all favourites.
                Producer.IsPreferred = !Producer.IsPreferred;
                DataManager.SaveFavourites();
            });
        }

        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            if (parameters.TryGetValue("xamlParam", out object xamlObj))
            {
                // get producer on producer page!
                try
                {
                    // A failure either in loading the producer or in loading its products sends
                    // the user back, instead of leaving a partly filled page.
                    Producer = await DataManager.GetProducer(xamlObj as string, true);
                    await LoadProducts(true);
                }
                catch
                {
                    // producer not available anymore
                    await NavigationService.GoBackAsync();
                    return;
                }
            }
            // track via google analytics
            try
            {
                // Also runs when no xamlParam was given, reading whatever Producer is already set.
                Plugin.GoogleAnalytics.GoogleAnalytics.Current.Tracker.SendEvent("Producer", "Opened", Producer.Name ?? "", Producer.IdLong);
            }
            catch { }
        }
    }
}
