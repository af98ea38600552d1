/*
 * Registers TestHelperService with Autofac as an IExtensionService, after letting the base module
 * run its own registrations first.
 */
using Autofac;
using Melreza.WebStore.Extensions.TestHelper.Services;
using Melreza.WebStore.Registration;

namespace Melreza.WebStore.Extensions.TestHelper.Runtime
{
	public class ApplicationDependencyModule : ApplicationModuleBase
	{
		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);
			builder.RegisterType<TestHelperService>().As<IExtensionService>();
		}
	}
}
