// Stand-in for Prism.Forms (Prism.Navigation, Prism.Navigation.Xaml): navigation by path with parameters, the view
// model lifecycle (OnNavigatedFrom, OnNavigatingTo, OnNavigatedTo, Destroy) and the NavigateTo markup extension.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);

        bool TryGetValue<T>(string key, out T value);
    }

    /// <summary>
    /// Built on Dictionary, so Add with a key already present throws ArgumentException; Prism's
    /// parameters keep a list of entries and accept a repeated key.
    /// </summary>
    public class NavigationParameters : Dictionary<string, object>, INavigationParameters
    {
        /// <summary>
        /// Only a value already of type T is found; Prism's TryGetValue also tries to convert a
        /// stored value of another type, such as a string to a number.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            var found = base.TryGetValue(key, out object o) && o is T;
            value = found ? (T)o : default;
            return found;
        }
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware, INavigatingAware { }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationService
    {
        Task NavigateAsync(string name, INavigationParameters parameters = null);

        Task<bool> GoBackAsync(INavigationParameters parameters = null);
    }

    // The navigation service of one page (or view); null: the application's, working from Application.MainPage.
    internal sealed class PageNavigationService : INavigationService
    {
        private static readonly HashSet<NavigationPage> Watched = new HashSet<NavigationPage>();
        private static INavigationParameters _backParameters;
        private readonly Element _view;

        public PageNavigationService(Element view) => _view = view;

        private Page Page
        {
            get
            {
                for (var e = _view; e != null; e = e.Parent)
                    if (e is Page p) return p;
                return Application.Current?.MainPage;
            }
        }

        public async Task NavigateAsync(string name, INavigationParameters parameters = null)
        {
            try { await Navigate(name, parameters); }
            catch (Exception e)
            {
                DeviceHost.Log("navigation to " + name + " failed: " + e);
                throw;
            }
        }

        private async Task Navigate(string path, INavigationParameters parameters)
        {
            var container = PrismContainer.Current;
            var current = Page;
            var host = path.StartsWith("/") || current == null ? null : Host(current);
            var from = host != null ? Leaf(host) : Leaf(Application.Current.MainPage);
            var created = new List<(Page Page, NavigationParameters Parameters)>();
            Page previous = null;
            foreach (var segment in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                var split = segment.Split('?', 2);
                var segmentParameters = new NavigationParameters();
                foreach (var p in parameters ?? Enumerable.Empty<KeyValuePair<string, object>>())
                    segmentParameters[p.Key] = p.Value;
                foreach (var pair in split.Length > 1 ? split[1].Split('&', StringSplitOptions.RemoveEmptyEntries) : new string[0])
                {
                    var kv = pair.Split('=', 2);
                    segmentParameters[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
                }
                if (!container.Pages.TryGetValue(split[0], out var type))
                    throw new KeyNotFoundException("No page registered for navigation as '" + split[0] + "'");
                var page = (Page)container.Resolve(type);
                if (ViewModelLocator.GetAutowireViewModel(page) == null) ViewModelLocator.SetAutowireViewModel(page, true);
                if (page is NavigationPage np) Watch(np);
                if (previous is MasterDetailPage mdp) mdp.Detail = page;
                else if (previous is NavigationPage nav) await nav.PushAsync(page);
                created.Add((page, segmentParameters));
                previous = page;
            }
            if (created.Count == 0) return;
            var first = created[0].Parameters;
            Call<INavigatedAware>(from, a => a.OnNavigatedFrom(first));
            foreach (var c in created) Call<INavigatingAware>(c.Page, a => a.OnNavigatingTo(c.Parameters));
            if (host != null)
            {
                Watch(host);
                await host.PushAsync(created[0].Page);
            }
            else
            {
                // When no NavigationPage can take a relative name, this stub replaces MainPage
                // with the new page; Prism would push that page modally and keep the current one.
                var old = Application.Current.MainPage;
                Application.Current.MainPage = created[0].Page;
                Destroy(old);
            }
            foreach (var c in created) Call<INavigatedAware>(c.Page, a => a.OnNavigatedTo(c.Parameters));
        }

        public async Task<bool> GoBackAsync(INavigationParameters parameters = null)
        {
            var page = Page;
            if (page == null || !(Host(page) is NavigationPage host) || host.Navigation.NavigationStack.Count < 2) return false;
            Watch(host);
            _backParameters = parameters;
            await host.PopAsync();
            return true;
        }

        // A page popped by GoBackAsync or by the device's back button.
        private static void OnPopped(object sender, NavigationEventArgs e)
        {
            var parameters = _backParameters ?? new NavigationParameters();
            _backParameters = null;
            Call<INavigatedAware>(e.Page, a => a.OnNavigatedFrom(parameters));
            Call<INavigatedAware>(Leaf(((NavigationPage)sender).CurrentPage), a => a.OnNavigatedTo(parameters));
            Destroy(e.Page);
        }

        private static void Watch(NavigationPage page)
        {
            lock (Watched)
                if (Watched.Add(page)) page.Popped += OnPopped;
        }

        // The NavigationPage a bare name is pushed onto, for navigation from this page.
        private static NavigationPage Host(Page page)
        {
            if (page is MasterDetailPage mdp)
            {
                mdp.IsPresented = false;
                return mdp.Detail as NavigationPage;
            }
            return page.Parent is NavigationPage nav ? nav : page.Parent is MasterDetailPage m ? Host(m) : page as NavigationPage;
        }

        private static Page Leaf(Page page) =>
            page is MasterDetailPage mdp ? Leaf(mdp.Detail) : page is NavigationPage nav ? Leaf(nav.CurrentPage) : page;

        // Runs the action on the page and on its view model (unless the view model is only inherited from its parent).
        private static void Call<T>(Page page, Action<T> action)
        {
            if (page == null) return;
            if (page is T view) action(view);
            if (page.BindingContext is T vm && page.BindingContext != page.Parent?.BindingContext) action(vm);
        }

        private static void Destroy(Page page)
        {
            if (page is MasterDetailPage mdp)
            {
                Destroy(mdp.Detail);
                Destroy(mdp.Master);
            }
            if (page is NavigationPage nav)
            {
                foreach (var p in nav.Navigation.NavigationStack.Reverse()) Destroy(p);
                lock (Watched)
                    if (Watched.Remove(nav)) nav.Popped -= OnPopped;
            }
            Call<IDestructible>(page, d => d.Destroy());
        }
    }
}

namespace Prism.Navigation.Xaml
{
    // {nav:NavigateTo Name=X}: a command navigating with the navigation service of the page the target element is on.
    public class NavigateToExtension : IMarkupExtension, ICommand
    {
        private Element _target;

        public string Name { get; set; }

        public event EventHandler CanExecuteChanged;

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            _target = (serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget)?.TargetObject as Element;
            return this;
        }

        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter) => await new PageNavigationService(_target).NavigateAsync(Name);
    }
}
