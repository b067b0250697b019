// Stand-in for Prism.Ioc (Prism.Forms, Prism.DryIoc.Forms): the container, handing on to
// Microsoft.Extensions.DependencyInjection; types nobody registered are built by ActivatorUtilities.
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(Ioc.IContainerRegistry containerRegistry);
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterInstance<TInterface>(TInterface instance);

        IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page;
    }

    internal sealed class PrismContainer : IContainerRegistry, IContainerProvider
    {
        internal static PrismContainer Current;
        internal readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();
        private readonly IServiceCollection _services = new ServiceCollection();
        private ServiceProvider _provider;
        [ThreadStatic] private static Element _building; // the view whose view model is being built (its INavigationService)

        public PrismContainer()
        {
            RegisterInstance<IContainerProvider>(this);
            Add(ServiceDescriptor.Transient(typeof(INavigationService), _ => new PageNavigationService(_building)));
            RegisterSingleton<Services.IPageDialogService, Services.PageDialogService>();
        }

        private IContainerRegistry Add(ServiceDescriptor service)
        {
            _services.Add(service);
            // Each registration drops the built provider, so singletons registered by type that
            // were resolved earlier are built anew afterwards, unlike DryIoc, whose one container
            // keeps them.
            _provider = null;
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom => Add(ServiceDescriptor.Singleton(typeof(TFrom), typeof(TTo)));

        public IContainerRegistry RegisterInstance<TInterface>(TInterface instance) => Add(ServiceDescriptor.Singleton(typeof(TInterface), instance));

        public IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page
        {
            // Only the name is recorded in this stub, and the page is not registered in the
            // container as Prism does; a later page with the same name replaces the earlier one.
            Pages[name ?? typeof(TView).Name] = typeof(TView);
            return this;
        }

        public object Resolve(Type type)
        {
            _provider ??= _services.BuildServiceProvider();
            return _provider.GetService(type) ?? ActivatorUtilities.CreateInstance(_provider, type);
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        // Builds a view model whose INavigationService belongs to the given view.
        internal object ResolveFor(Type type, Element view)
        {
            var outer = _building;
            _building = view;
            try { return Resolve(type); }
            finally { _building = outer; }
        }
    }
}
