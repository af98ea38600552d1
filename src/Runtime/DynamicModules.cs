using System;
using Melreza.WebStore.Registration;
using Autofac;
using System.Collections.Generic;

namespace Melreza.WebStore.Extensions.TestHelper.Runtime
{
    /// <summary>
    /// A dynamic module to register in application container.
    /// </summary>
    public class DynamicApplicationModule : ApplicationModuleBase
    {
        /// <summary>
        /// The list is static, so builders added here persist for the life of the process and apply
        /// to every container built from this module type afterwards; it is a plain List with no
        /// locking, so concurrent adds during a container build are not guarded.
        /// </summary>
        private static readonly ICollection<Action<ContainerBuilder>> _registrationBuilders = new List<Action<ContainerBuilder>>();

        /// <summary>
        /// Gets the builders that registers new components in the dynamic module.
        /// </summary>
        /// <value>The registration builders.</value>
        public static ICollection<Action<ContainerBuilder>> RegistrationBuilders { get { return _registrationBuilders; } }

        /// <summary>
        /// Adds registrations to the container.
        /// </summary>
        /// <param name="builder">The builder.</param>
        protected override void Load(ContainerBuilder builder)
        {
            // Base registrations go in first, so a builder that registers the same service
            // overrides the base one under Autofac's last-registration-wins rule.
            base.Load(builder);
            // Builders run in insertion order and only when Load runs, so a builder added after
            // the container is built has no effect until that container is rebuilt.
            foreach (var registrationBuilder in RegistrationBuilders)
            {
                registrationBuilder(builder);
            }
        }
    }
    /// <summary>
    /// A dynamic module to register in seller container.
    /// </summary>
    public class DynamicSellerModule : SellerModuleBase
    {
        /// <summary>
        /// Static and shared like the application module's list: entries stay for the process
        /// lifetime and apply to every seller container built later.
        /// </summary>
        private static readonly ICollection<Action<ContainerBuilder>> _registrationBuilders = new List<Action<ContainerBuilder>>();

        /// <summary>
        /// Gets the builders that registers new components in the dynamic module.
        /// </summary>
        /// <value>The registration builders.</value>
        public static ICollection<Action<ContainerBuilder>> RegistrationBuilders { get { return _registrationBuilders; } }

        /// <summary>
        /// Adds registrations to the container.
        /// </summary>
        /// <param name="builder">The builder.</param>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            foreach (var registrationBuilder in RegistrationBuilders)
            {
                registrationBuilder(builder);
            }
        }
    }
    /// <summary>
    /// A dynamic module to register in store container.
    /// </summary>
    public class DynamicStoreModule : StoreModuleBase
    {
        /// <summary>
        /// Static and shared: entries stay for the process lifetime and apply to every store
        /// container built later.
        /// </summary>
        private static readonly ICollection<Action<ContainerBuilder>> _registrationBuilders = new List<Action<ContainerBuilder>>();

        /// <summary>
        /// Gets the builders that registers new components in the dynamic module.
        /// </summary>
        /// <value>The registration builders.</value>
        public static ICollection<Action<ContainerBuilder>> RegistrationBuilders { get { return _registrationBuilders; } }

        /// <summary>
        /// Adds registrations to the container.
        /// </summary>
        /// <param name="builder">The builder.</param>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            foreach (var registrationBuilder in RegistrationBuilders)
            {
                registrationBuilder(builder);
            }
        }
    }
}
