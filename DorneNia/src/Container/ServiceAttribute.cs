using System;
using System.Linq;

namespace DorneNia.Container
{
    /// <summary>
    /// Service annotation that provides all required information for component (class), like type(s) it represents and interceptors that 
    /// should be applied on them. Interceptors sources could also be defined with [Interceptor] annotation for each interceptor.
    /// Example: [Service(typeof(ICommunicationSender))]
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ServiceAttribute : ComponentAttribute
    {
        private readonly Type[] serviceTypes;

        public ServiceAttribute(Type serviceType, params Type[] additionalServiceTypes)
        {
            // Rejected here, so the first entry of the service types is never null.
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }
            // The primary type always comes first. Repeated additional types are kept as given.
            serviceTypes = new[] { serviceType }.Concat(additionalServiceTypes).ToArray();
        } 

        public override Type[] GetServiceTypes(Type implementationType)
        {
            return serviceTypes ?? new[] { implementationType };
        }

        public override Type[] GetInterceptors(Type implementationType)
        {
            // Passing false ignores [Interceptor] on base classes. Distinct keeps a type that is
            // listed twice from being applied twice.
            return implementationType.GetCustomAttributes(typeof(InterceptorAttribute), false) //Reading interceptor attributes
                .Cast<InterceptorAttribute>().Select(i => i.InterceptorType)//Transform to Interceptor types
                .Distinct()
                .ToArray();
        }
    }
}
