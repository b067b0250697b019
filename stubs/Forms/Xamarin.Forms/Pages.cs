// Stand-in for Xamarin.Forms: pages (Page, ContentPage, NavigationPage with its stack and attached TitleView etc.,
// MasterDetailPage), Appearing/Disappearing, navigation (INavigation), Application, and platform configuration.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
    }

    // Navigation of an element: the stack of the nearest NavigationPage.
    internal sealed class NavigationProxy : INavigation
    {
        private readonly Element _owner;

        public NavigationProxy(Element owner) { _owner = owner; }

        private NavigationPage Nav
        {
            get
            {
                for (var e = _owner; e != null; e = e.Parent)
                    if (e is NavigationPage n) return n;
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            }
        }

        public IReadOnlyList<Page> NavigationStack => Nav.Stack;
        public Task PushAsync(Page page) => Nav.PushAsync(page);
        public Task<Page> PopAsync() => Nav.PopAsync();
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

        private readonly ObservableCollection<ToolbarItem> _toolbarItems = new ObservableCollection<ToolbarItem>();
        private bool _appeared;

        public Page()
        {
            _toolbarItems.CollectionChanged += (s, e) =>
            {
                foreach (var t in e.NewItems?.OfType<ToolbarItem>() ?? Enumerable.Empty<ToolbarItem>()) t.Parent = this;
            };
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<ToolbarItem> ToolbarItems => _toolbarItems;
        public bool HasAppeared => _appeared;

        protected virtual void OnAppearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        // The page (and the page it shows: navigation top, detail) is on screen now.
        public void SendAppearing()
        {
            if (_appeared) return;
            _appeared = true;
            // No Appearing event is raised here, unlike the Xamarin.Forms Page, which raises
            // Appearing after OnAppearing.
            OnAppearing();
            ShownChild?.SendAppearing();
        }

        /// <summary>
        /// Only clears the flag and passes the call on to the shown child in this stub; the
        /// Xamarin.Forms Page also calls OnDisappearing and raises its Disappearing event.
        /// </summary>
        public void SendDisappearing()
        {
            if (!_appeared) return;
            _appeared = false;
            ShownChild?.SendDisappearing();
        }

        // The back button: true when the page handled it.
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        internal virtual Page ShownChild => null;

        internal override IEnumerable<Element> LogicalChildrenAll
        {
            get
            {
                foreach (var c in base.LogicalChildrenAll) yield return c;
                foreach (var t in _toolbarItems) yield return t;
                if (NavigationPage.GetTitleView(this) is View tv) yield return tv;
            }
        }

        /// <summary>
        /// Each call returns a new configuration that holds no reference to the page, so extension
        /// methods on it cannot reach the page; in Xamarin.Forms the configuration exposes its
        /// Element.
        /// </summary>
        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T, Page>();
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) =>
            {
                var p = (ContentPage)b;
                p.RemoveLogicalChild(o as View);
                p.AddLogicalChild(n as View);
            });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page; }
        public Page Page { get; }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null,
            propertyChanged: (b, o, n) =>
            {
                if (o is View ov && ov.Parent == b) ov.Parent = null;
                if (n is View nv && b is Element e) nv.Parent = e;
            });
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);

        private Page[] _stack = new Page[0];

        public NavigationPage() { }

        public NavigationPage(Page root) { PushPage(root); }

        public Page CurrentPage => _stack.LastOrDefault();
        internal IReadOnlyList<Page> Stack => _stack;

        public event EventHandler<NavigationEventArgs> Popped;

        // Only the top page is shown; every page of the stack keeps this page as parent.
        public override IReadOnlyList<Element> LogicalChildren => CurrentPage == null ? new Element[0] : new Element[] { CurrentPage };
        internal override Page ShownChild => CurrentPage;

        private void PushPage(Page page)
        {
            var previous = CurrentPage;
            _stack = _stack.Concat(new[] { page }).ToArray();
            AddLogicalChild(page);
            if (HasAppeared)
            {
                previous?.SendDisappearing();
                page.SendAppearing();
            }
            OnPropertyChanged(nameof(CurrentPage));
        }

        /// <summary>
        /// The push completes at once with no animation and raises no event in this stub; the
        /// Xamarin.Forms NavigationPage also raises its Pushed event.
        /// </summary>
        public Task PushAsync(Page page)
        {
            PushPage(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            if (_stack.Length <= 1) return Task.FromResult<Page>(null);
            var page = CurrentPage;
            RemovePage(page);
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        private void RemovePage(Page page)
        {
            var wasTop = page == CurrentPage;
            _stack = _stack.Where(p => p != page).ToArray();
            if (wasTop && HasAppeared) page.SendDisappearing();
            RemoveLogicalChild(page);
            if (wasTop && HasAppeared) CurrentPage?.SendAppearing();
            OnPropertyChanged(nameof(CurrentPage));
        }

        // The back button pops the stack unless the top page handles it.
        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true) return true;
            if (_stack.Length <= 1) return false;
            PopAsync();
            return true;
        }
    }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage), false);
        public static readonly BindableProperty IsGestureEnabledProperty = BindableProperty.Create(nameof(IsGestureEnabled), typeof(bool), typeof(MasterDetailPage), true);
        public static readonly BindableProperty MasterBehaviorProperty = BindableProperty.Create(nameof(MasterBehavior), typeof(MasterBehavior), typeof(MasterDetailPage), MasterBehavior.Default);

        private Page _master, _detail;

        public Page Master
        {
            get => _master;
            // No check that the new master page has a Title in this stub; Xamarin.Forms throws
            // InvalidOperationException when a Master page without a Title is set.
            set
            {
                if (_master != null) RemoveLogicalChild(_master);
                _master = value;
                AddLogicalChild(value);
                OnPropertyChanged();
            }
        }

        public Page Detail
        {
            get => _detail;
            set
            {
                var old = _detail;
                if (old == value) return;
                if (HasAppeared) old?.SendDisappearing();
                if (old != null) RemoveLogicalChild(old);
                _detail = value;
                AddLogicalChild(value);
                OnPropertyChanged();
                if (HasAppeared) value?.SendAppearing();
            }
        }

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public bool IsGestureEnabled { get => (bool)GetValue(IsGestureEnabledProperty); set => SetValue(IsGestureEnabledProperty, value); }
        public MasterBehavior MasterBehavior { get => (MasterBehavior)GetValue(MasterBehaviorProperty); set => SetValue(MasterBehaviorProperty, value); }

        // The detail is shown; the master (drawer) only while IsPresented.
        public override IReadOnlyList<Element> LogicalChildren =>
            new[] { IsPresented ? _master : null, _detail }.Where(p => p != null).ToArray();

        internal override Page ShownChild => _detail;

        // The back button goes to the detail (its navigation stack pops).
        protected override bool OnBackButtonPressed() => _detail?.SendBackButtonPressed() == true;
    }

    public class Application : Element, IResourcesProvider
    {
        private static Application s_current;
        private ResourceDictionary _resources;
        private Page _mainPage;

        public Application() { s_current = this; }

        public static Application Current
        {
            get => s_current;
            set => s_current = value;
        }

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set { _resources = value; OnPropertyChanged(); }
        }

        public bool IsResourcesCreated => _resources != null;

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                var old = _mainPage;
                if (old == value) return;
                old?.SendDisappearing();
                if (old != null) RemoveLogicalChild(old);
                _mainPage = value;
                AddLogicalChild(value);
                OnPropertyChanged();
                value?.SendAppearing();
            }
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }

        // The device starts and backgrounds the app through these.
        public void SendStart() => OnStart();

        public void SendSleep()
        {
            OnSleep();
            CurrentPageOf(this)?.SendDisappearing();
        }

        // The page on screen: from the main page down through the navigation top / detail to a leaf page.
        public static Page CurrentPageOf(Application app)
        {
            var page = app?.MainPage;
            while (page?.ShownChild != null) page = page.ShownChild;
            return page;
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public interface IConfigPlatform { }
    public sealed class iOS : IConfigPlatform { }
    public sealed class Android : IConfigPlatform { }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element { }

    internal sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element { }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    using FormsElement = Xamarin.Forms.Page;

    // iOS only: nothing to do on this Android device.
    public static class Page
    {
        /// <summary>
        /// Returns the configuration unchanged and stores nothing in this stub; Xamarin.Forms sets
        /// the page's iOS UseSafeArea value.
        /// </summary>
        public static IPlatformElementConfiguration<iOS, FormsElement> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsElement> config, bool value) => config;
    }
}
