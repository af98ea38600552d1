using System;
using System.ServiceModel;
using Melreza.WebStore.Runtime;

namespace Melreza.WebStore.Extensions.TestHelper.www
{
    /// <summary>
    /// Helper service that enables to manage test initialization.
    /// Do not use it in an other context than tests.
    /// </summary>
    [ServiceContract]
    public class TestHelperService : IExtensionService
    {

        /// <summary>
        /// Resets the work component activator container.
        /// </summary>
        /// <param name="storeId">The store's Id.</param>
        [OperationContract]
        public void ResetWorkerComponentActivator(Guid storeId)
        {
            try
            {
                // A read unit of work is opened only to reach the store context for the given id;
                // disposing it ends that context once the reset is done.
                using (UnitOfWorkContext context = new UnitOfWorkContext(storeId, UnitOfWorkContext.ConstructorType.Read))
                {
                    context.StoreContext.WorkerComponentActivator.ResetContainer();
                }
            }
            catch (Exception e)
            {
                // Logging goes through the ambient UnitOfWorkContext.Current, which here is read
                // after the using block has already disposed its context.
                UnitOfWorkContext.Current.Logger.Log(Logging.LogLevel.Critical, e);
                // Rethrowing as FaultException sends the message to the WCF client as a fault
                // instead of a generic server error.
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Updates the content types of the seller.
        /// </summary>
        /// <param name="sellerId">The seller's id.</param>
        [OperationContract]
        public void UpdateContentTypes(Guid sellerId)
        {
            try
            {
                Application.Current.GetSellerContext(sellerId).ContentTypeManager.UpdateContentTypes();
            }
            catch (Exception e)
            {
                UnitOfWorkContext.Current.Logger.Log(Logging.LogLevel.Critical, e);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Ensures the runtime scope initialized in the Lifetime Scope Provider.
        /// </summary>
        /// <param name="sellerId">The seller's id.</param>
        /// <param name="storeId">The store's id.</param>
        [OperationContract]
        public void EnsureRuntimeScopeInitialized(Guid? sellerId, Guid? storeId)
        {
            try
            {
                // Either id may be null, so the scope resolved can be application-wide,
                // seller-level or store-level.
                var lifetimeScopeProvider = Application2.Current.LifetimeScopeProvider;
                var runtimeLifetimeScope = lifetimeScopeProvider.GetLifetimeScope(sellerId, storeId);
                // Beginning and immediately disposing a child scope forces the runtime scope to be
                // created without keeping any component alive.
                using (runtimeLifetimeScope.BeginLifetimeScope())
                {
                }
            }
            catch (Exception e)
            {
                UnitOfWorkContext.Current.Logger.Log(Logging.LogLevel.Critical, e);
                throw new FaultException(e.Message);
            }
        }
    }
}
