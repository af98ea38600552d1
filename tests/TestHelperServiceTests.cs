using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Autofac;
using Melreza.WebStore.Extensions;
using Melreza.WebStore.Extensions.TestHelper.Runtime;
using Melreza.WebStore.Extensions.TestHelper.Services;
using Melreza.WebStore.Runtime;
using Xunit;

namespace Melreza.WebStore.Extensions.TestHelper.Tests
{
    /// <summary>
    /// Application.Current and the RegistrationBuilders are process-wide, so these tests share one
    /// class (one collection) and each clears what it adds.
    /// </summary>
    public class TestHelperServiceTests : IDisposable
    {
        private readonly Guid _sellerId = Guid.NewGuid();
        private readonly Guid _storeId = Guid.NewGuid();

        public class Worker
        {
        }

        public class LateWorker
        {
        }

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so clearing here
        /// keeps one test's registrations out of the next host's modules.
        /// </summary>
        public void Dispose()
        {
            DynamicApplicationModule.RegistrationBuilders.Clear();
            DynamicSellerModule.RegistrationBuilders.Clear();
            DynamicStoreModule.RegistrationBuilders.Clear();
        }

        /// <summary>
        /// Constructing Application sets Application.Current, which is why the new instance can be
        /// discarded.
        /// </summary>
        private IExtensionService StartHost()
        {
            new Application(new Dictionary<Guid, Guid> { { _storeId, _sellerId } }, typeof(TestHelperService).Assembly);
            return Application.Current.Container.Resolve<IExtensionService>();
        }

        [Fact]
        public void HostLoadsExtension()
        {
            DynamicApplicationModule.RegistrationBuilders.Add(b => b.RegisterType<Worker>());

            Assert.IsType<TestHelperService>(StartHost());
            Assert.True(Application.Current.Container.IsRegistered<Worker>());
        }

        [Fact]
        public void ResetWorkerComponentActivatorRebuildsStoreContainer()
        {
            // InstancePerLifetimeScope makes Activate return the same Worker until the store scope
            // is replaced, so NotSame below shows a rebuild.
            DynamicStoreModule.RegistrationBuilders.Add(b => b.RegisterType<Worker>().InstancePerLifetimeScope());
            var service = (TestHelperService)StartHost();
            var activator = Application.Current.GetStoreContext(_storeId).WorkerComponentActivator;
            var before = activator.Activate<Worker>();
            // Activate has already built the store scope, so this builder is not seen until the
            // reset builds the scope again.
            DynamicStoreModule.RegistrationBuilders.Add(b => b.RegisterType<LateWorker>());
            Assert.False(activator.Container.IsRegistered<LateWorker>());

            service.ResetWorkerComponentActivator(_storeId);

            Assert.NotSame(before, activator.Activate<Worker>());
            Assert.True(activator.Container.IsRegistered<LateWorker>());
        }

        [Fact]
        public void UpdateContentTypesReadsSellerRegistrations()
        {
            DynamicSellerModule.RegistrationBuilders.Add(b => b.RegisterInstance(new ContentType { Name = "Article" }));
            DynamicSellerModule.RegistrationBuilders.Add(b => b.RegisterInstance(new ContentType { Name = "Page" }));
            var service = (TestHelperService)StartHost();
            var manager = Application.Current.GetSellerContext(_sellerId).ContentTypeManager;
            // The list stays empty until an update resolves it from the seller scope, although the
            // builders were added before the host started.
            Assert.Empty(manager.ContentTypes);

            service.UpdateContentTypes(_sellerId);

            Assert.Equal(new[] { "Article", "Page" }, manager.ContentTypes.Select(t => t.Name));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EnsureRuntimeScopeInitializedBuildsScopeAtCall(bool store)
        {
            // With false, storeId is null and the seller scope is checked. With true,
            // GetLifetimeScope returns the store scope because storeId has a value.
            var builders = store ? DynamicStoreModule.RegistrationBuilders : DynamicSellerModule.RegistrationBuilders;
            Guid? storeId = store ? _storeId : null;
            builders.Add(b => b.RegisterType<Worker>());
            var service = (TestHelperService)StartHost();

            service.EnsureRuntimeScopeInitialized(_sellerId, storeId);
            // LateWorker is added only after the call, so its absence shows the scope was built
            // during that call and not at the later lookup.
            builders.Add(b => b.RegisterType<LateWorker>());

            var scope = Application2.Current.LifetimeScopeProvider.GetLifetimeScope(_sellerId, storeId);
            Assert.True(scope.IsRegistered<Worker>());
            Assert.False(scope.IsRegistered<LateWorker>());
        }

        public static IEnumerable<object[]> Operations()
        {
            // dynamic binds each call at run time, so one delegate serves both service objects.
            var operations = new Action<dynamic, Guid>[]
            {
                (service, id) => service.ResetWorkerComponentActivator(id),
                (service, id) => service.UpdateContentTypes(id),
                (service, id) => service.EnsureRuntimeScopeInitialized(id, null),
            };
            // Three operations, two cases each: the host's service expecting Error, the www one
            // expecting Critical, six cases in all.
            for (var operation = 0; operation < operations.Length; operation++)
            {
                yield return new object[] { false, "Error", operations[operation] };
                yield return new object[] { true, "Critical", operations[operation] };
            }
        }

        [Theory]
        [MemberData(nameof(Operations))]
        public void UnknownIdIsLoggedAndSentAsFault(bool web, string level, Action<dynamic, Guid> operation)
        {
            var host = StartHost();
            var service = web ? new www.TestHelperService() : (object)host;
            var unknownId = Guid.NewGuid();
            var log = new StringWriter();
            // Logger writes to Console.Error. The finally restores the original writer even when
            // an assertion fails.
            var standardError = Console.Error;
            Console.SetError(log);
            try
            {
                var fault = Assert.Throws<FaultException>(() => operation(service, unknownId));

                Assert.Contains(unknownId.ToString(), fault.Message);
                // Trimmed output must equal this exact text, so exactly one entry was logged, and
                // its message is the fault's.
                Assert.Equal(level + ": " + fault.Message, log.ToString().Trim());
            }
            finally
            {
                Console.SetError(standardError);
            }
        }
    }
}
