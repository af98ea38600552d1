// The host's part, played with the stand-in host from stubs/: it loads the extension with one seller
// owning one store, registers the content types named in the arguments and a worker component, and
// calls the extension's service as the host serves it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Autofac;
using Melreza.WebStore.Extensions;
using Melreza.WebStore.Extensions.TestHelper.Runtime;
using Melreza.WebStore.Extensions.TestHelper.Services;
using Melreza.WebStore.Runtime;

var sellerId = Guid.NewGuid();
var storeId = Guid.NewGuid();
var application = new Application(new Dictionary<Guid, Guid> { { storeId, sellerId } }, typeof(TestHelperService).Assembly);
foreach (var name in args)
{
    DynamicSellerModule.RegistrationBuilders.Add(b => b.RegisterInstance(new ContentType { Name = name }));
}
DynamicStoreModule.RegistrationBuilders.Add(b => b.RegisterType<Worker>().InstancePerLifetimeScope());

var service = (TestHelperService)application.Container.Resolve<IExtensionService>();
service.EnsureRuntimeScopeInitialized(sellerId, storeId);
service.UpdateContentTypes(sellerId);
Console.WriteLine("Content types: " + string.Join(", ", application.GetSellerContext(sellerId).ContentTypeManager.ContentTypes.Select(t => t.Name)));

var activator = application.GetStoreContext(storeId).WorkerComponentActivator;
var worker = activator.Activate<Worker>();
service.ResetWorkerComponentActivator(storeId);
Console.WriteLine("New worker after reset: " + (activator.Activate<Worker>() != worker));

try
{
    service.ResetWorkerComponentActivator(Guid.NewGuid());
}
catch (FaultException fault)
{
    Console.WriteLine("Fault for an unknown store: " + fault.Message);
}

class Worker
{
}
