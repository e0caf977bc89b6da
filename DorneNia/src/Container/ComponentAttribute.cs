using System;
using Castle.Core;

namespace DorneNia.Container
{
    /// <summary>
    /// Describes component and defines component type and life style,
    /// and provides ability to Intercept calls to component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public abstract class ComponentAttribute : Attribute
    {
        protected ComponentAttribute()
        {
            // Transient unless a derived attribute or its user sets Lifestyle.
            Lifestyle = LifestyleType.Transient;
        }

        /// <summary>
        /// Represents set of service types represented by this component.
        /// </summary>
        /// <returns>Array of Types that serves by this component</returns>
        public virtual Type[] GetServiceTypes(Type implementationType)
        {
            // By default the class is registered as its own service.
            return new[] { implementationType };
        }

        /// <summary>
        /// Provide ability to declare component interceptors
        /// </summary>
        /// <returns>Array of Interceptor types that should be applied to this component.</returns>
        public virtual Type[] GetInterceptors(Type implementationType)
        {
            // An empty array means no interceptors are attached.
            return new Type[0];
        }

        /// <summary>
        /// Provide ability to give Component name to this component.
        /// </summary>
        /// <returns></returns>
        public virtual string GetName(Type implementationType)
        {
            // The full type name keeps component names distinct across namespaces.
            return implementationType.FullName;
        }

        /// <summary>
        /// Specifies component lifestyle.
        /// Default is LifestyleType.Transient;
        /// </summary>
        public virtual LifestyleType Lifestyle { get; set; }
    }
}
