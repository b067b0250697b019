// Stand-in for Prism.Forms / Prism.DryIoc.Forms: PrismApplication builds the container, runs the platform's and the
// App's RegisterTypes, then OnInitialized.
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public abstract class PrismApplicationBase : Application
    {
        protected PrismApplicationBase(IPlatformInitializer initializer = null)
        {
            var container = PrismContainer.Current = new PrismContainer();
            Container = container;
            initializer?.RegisterTypes(container);
            // No module catalog is configured and no modules are initialized in this stub, unlike
            // Prism, which does both before OnInitialized.
            RegisterTypes(container);
            NavigationService = container.Resolve<INavigationService>();
            OnInitialized();
        }

        public IContainerProvider Container { get; }

        protected INavigationService NavigationService { get; set; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer = null) : base(initializer) { }
    }
}
