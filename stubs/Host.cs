// Stand-in for the store platform, the host program that loads this extension and is not here.
// It holds only the members that the extension, its tests and the example call, and does the
// real work they rely on: containers built from the extension's modules, and sellers and stores.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Melreza.WebStore.Logging;
using Melreza.WebStore.Registration;

namespace Melreza.WebStore.Extensions
{
    /// <summary>A service that an extension offers to the platform.</summary>
    public interface IExtensionService
    {
    }
}

namespace Melreza.WebStore.Registration
{
    /// <summary>A module loaded into the application container.</summary>
    public abstract class ApplicationModuleBase : Autofac.Module
    {
    }

    /// <summary>A module loaded into each seller's lifetime scope.</summary>
    public abstract class SellerModuleBase : Autofac.Module
    {
    }

    /// <summary>A module loaded into each store's lifetime scope.</summary>
    public abstract class StoreModuleBase : Autofac.Module
    {
    }
}

namespace Melreza.WebStore.Logging
{
    public enum LogLevel
    {
        Error,
        Critical
    }

    public class Logger
    {
        /// <summary>Writes the level and the exception's message to standard error.</summary>
        public void Log(LogLevel level, Exception exception) => Console.Error.WriteLine("{0}: {1}", level, exception.Message);
    }
}

namespace Melreza.WebStore.Runtime
{
    /// <summary>The platform's application: its container, sellers and stores; the last one created is Current.</summary>
    public class Application
    {
        private readonly Dictionary<Guid, SellerContext> _sellers = new();
        private readonly Dictionary<Guid, StoreContext> _stores = new();

        /// <summary>
        /// Builds the container from the extensions' application modules; a seller's or store's
        /// scope is built from their seller or store modules on first use.
        /// </summary>
        public Application(IDictionary<Guid, Guid> sellerOfStore, params Assembly[] extensions)
        {
            var builder = new ContainerBuilder();
            builder.RegisterAssemblyModules<ApplicationModuleBase>(extensions);
            Container = builder.Build();
            foreach (var sellerId in sellerOfStore.Values.Distinct())
            {
                _sellers[sellerId] = new SellerContext(new Lazy<ILifetimeScope>(() =>
                    Container.BeginLifetimeScope(b => b.RegisterAssemblyModules<SellerModuleBase>(extensions))));
            }
            foreach (var store in sellerOfStore)
            {
                _stores[store.Key] = new StoreContext(() =>
                    _sellers[store.Value].Scope.Value.BeginLifetimeScope(b => b.RegisterAssemblyModules<StoreModuleBase>(extensions)));
            }
            LifetimeScopeProvider = new LifetimeScopeProvider(this);
            Current = this;
        }

        public static Application Current { get; private set; }
        public IContainer Container { get; }
        public LifetimeScopeProvider LifetimeScopeProvider { get; }
        public SellerContext GetSellerContext(Guid sellerId) => _sellers[sellerId];
        public StoreContext GetStoreContext(Guid storeId) => _stores[storeId];
    }

    /// <summary>The platform's other entry point to the same application.</summary>
    public static class Application2
    {
        public static Application Current => Application.Current;
    }

    public class LifetimeScopeProvider
    {
        private readonly Application _application;

        public LifetimeScopeProvider(Application application) => _application = application;

        /// <summary>The store's scope for a store id, else the seller's for a seller id, else the container.</summary>
        public ILifetimeScope GetLifetimeScope(Guid? sellerId, Guid? storeId)
        {
            if (storeId.HasValue)
                return _application.GetStoreContext(storeId.Value).WorkerComponentActivator.Container;
            if (sellerId.HasValue)
                return _application.GetSellerContext(sellerId.Value).Scope.Value;
            return _application.Container;
        }
    }

    public class SellerContext
    {
        public SellerContext(Lazy<ILifetimeScope> scope)
        {
            Scope = scope;
            ContentTypeManager = new ContentTypeManager(scope);
        }

        public Lazy<ILifetimeScope> Scope { get; }
        public ContentTypeManager ContentTypeManager { get; }
    }

    public class ContentType
    {
        public string Name { get; set; }
    }

    public class ContentTypeManager
    {
        private readonly Lazy<ILifetimeScope> _scope;

        public ContentTypeManager(Lazy<ILifetimeScope> scope) => _scope = scope;

        /// <summary>The seller's content types, as of the last update.</summary>
        public IList<ContentType> ContentTypes { get; private set; } = new List<ContentType>();

        /// <summary>Makes the content types registered in the seller's scope the seller's own.</summary>
        public void UpdateContentTypes() => ContentTypes = _scope.Value.Resolve<IEnumerable<ContentType>>().ToList();
    }

    public class StoreContext
    {
        public StoreContext(Func<ILifetimeScope> buildScope) => WorkerComponentActivator = new WorkerComponentActivator(buildScope);
        public WorkerComponentActivator WorkerComponentActivator { get; }
    }

    /// <summary>Creates a store's worker components from the store's scope, built on first use.</summary>
    public class WorkerComponentActivator
    {
        private readonly Func<ILifetimeScope> _buildScope;
        private ILifetimeScope _container;

        public WorkerComponentActivator(Func<ILifetimeScope> buildScope) => _buildScope = buildScope;
        public ILifetimeScope Container => _container ??= _buildScope();
        public T Activate<T>() => Container.Resolve<T>();

        /// <summary>Disposes the store's scope, so that the next use builds it again.</summary>
        public void ResetContainer()
        {
            _container?.Dispose();
            _container = null;
        }
    }

    /// <summary>
    /// A unit of work on a store. The one opened last and not yet disposed is <see cref="Current"/>;
    /// when none is open, it is an application-wide one with no store.
    /// </summary>
    public class UnitOfWorkContext : IDisposable
    {
        public enum ConstructorType
        {
            Read,
            Store
        }

        private static readonly UnitOfWorkContext _application = new UnitOfWorkContext();
        [ThreadStatic]
        private static UnitOfWorkContext _current;
        private readonly UnitOfWorkContext _previous;

        private UnitOfWorkContext()
        {
        }

        public UnitOfWorkContext(Guid storeId, ConstructorType type)
        {
            StoreContext = Application.Current.GetStoreContext(storeId);
            _previous = _current;
            _current = this;
        }

        public static UnitOfWorkContext Current => _current ?? _application;
        public StoreContext StoreContext { get; }
        public Logger Logger { get; } = new Logger();
        public void Dispose() => _current = _previous;
    }
}
