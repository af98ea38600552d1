/*
 * Exposes three WCF operations that act on runtime state: resetting a store's worker component
 * container, updating a seller's content types, and obtaining a lifetime scope for a seller and
 * store. Each operation logs any exception through the current unit of work's logger and rethrows
 * it as a FaultException that carries only the message.
 */
using System;
using System.ServiceModel;
using Melreza.WebStore.Logging;
using Melreza.WebStore.Runtime;

namespace Melreza.WebStore.Extensions.TestHelper.Services
{
	[ServiceContract]
	public class TestHelperService : IExtensionService
	{
		[OperationContract]
		public void ResetWorkerComponentActivator(Guid storeId)
		{
			try
			{
				using (var context = new UnitOfWorkContext(storeId, UnitOfWorkContext.ConstructorType.Store))
				{
					context.StoreContext.WorkerComponentActivator.ResetContainer();
				}
			}
			catch (Exception ex)
			{
				UnitOfWorkContext.Current.Logger.Log(LogLevel.Error, ex);
				throw new FaultException(ex.Message);
			}
		}

		[OperationContract]
		public void UpdateContentTypes(Guid sellerId)
		{
			try
			{
				var sellerContext = Application.Current.GetSellerContext(sellerId);
				sellerContext.ContentTypeManager.UpdateContentTypes();
			}
			catch(Exception ex)
			{
				UnitOfWorkContext.Current.Logger.Log(LogLevel.Error, ex);
				throw new FaultException(ex.Message);
			}
		}

		[OperationContract]
		public void EnsureRuntimeScopeInitialized(Guid? sellerId, Guid? storeId)
		{
			try
			{
				// Opening and immediately disposing a nested scope makes sure the parent scope for
				// these ids is obtained, without resolving any component.
				using (Application2.Current.LifetimeScopeProvider.GetLifetimeScope(sellerId, storeId).BeginLifetimeScope())
				{
				}
			}
			catch(Exception ex)
			{
				UnitOfWorkContext.Current.Logger.Log(LogLevel.Error, ex);
				throw new FaultException(ex.Message);
			}
		}
	}
}
