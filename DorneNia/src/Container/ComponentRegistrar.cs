using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Castle.Core;
using Castle.MicroKernel.Registration;
using Castle.Windsor;

namespace DorneNia.Container
{
    /// <summary>
    /// Registrar that uses Windsor as an IOC.
    /// </summary>
    public class ComponentRegistrar
    {
        /// <summary>
        /// Scans assembly for [Service] information and registers components.
        /// </summary>
        /// <typeparam name="TSomeType">Get assembly holding type</typeparam>
        public ComponentRegistrar AutoRegisterFromAssemblyOf<TSomeType>(IWindsorContainer container)
        {
            // Assembly.GetTypes throws ReflectionTypeLoadException if any type in the assembly
            // cannot be loaded.
            return AutoRegister(container, typeof(TSomeType).Assembly.GetTypes());
        }

        /// <summary>
        /// Scans assembly for [Service] information and registers components.
        /// </summary>
        /// <param name="typeFromAssembly">Get assembly holding type</param>
        public ComponentRegistrar AutoRegisterFromAssemblyOf(WindsorContainer container, Type typeFromAssembly)
        {
            return AutoRegister(container, typeFromAssembly.Assembly.GetTypes());
        }

        /// <summary>
        /// Registers Windsor as Self-registered IOC service.
        /// Required for components to be able to resolve other components.
        /// </summary>
        public ComponentRegistrar WindsorSelfRegistrar(IWindsorContainer container)
        {
            // Registers the existing instance so components can take IWindsorContainer as a
            // dependency.
            container.Register(Component.For<IWindsorContainer>().Instance(container));
            return this;
        }

        protected ComponentRegistrar AutoRegister(IWindsorContainer container, params Type[] types)
        {
            // Each type yields one registration per ComponentAttribute found, including ones
            // inherited from base classes.
            var registrations = types
                .Where(HasServiceAttribute) //Only types that has [Service] attribute should be considered
                .SelectMany(t => RegistrationsFromType(t))
                .ToArray();

            // All registrations go to Windsor in one call.
            container.Register(registrations);
            return this;
        }

        private IEnumerable<IRegistration> RegistrationsFromType(Type type)
        {
            // Service types, lifestyle and interceptors all come from the attribute. Interceptors
            // are referenced by type, so the container must also be able to resolve them.
            return GetAttributes<ComponentAttribute>(type).Select(a =>
                (IRegistration)Component.For(a.GetServiceTypes(type))
                    .ImplementedBy(type)
                    .LifeStyle.Is(a.Lifestyle)
                    .Interceptors(a.GetInterceptors(type).Select(t => InterceptorReference.ForType(t)).ToArray()).Registration
            );
        }

        private bool HasServiceAttribute(Type type)
        {
            return GetAttributes<ComponentAttribute>(type).Any();
        }

        private IEnumerable<TAttribute> GetAttributes<TAttribute>(ICustomAttributeProvider iCanHasAttributzors)
        {
            // Passing true makes attributes on base classes count, so subclasses of an attributed
            // class are registered too.
            return iCanHasAttributzors.GetCustomAttributes(typeof(TAttribute), true).Cast<TAttribute>();
        }
    }
}
