using System;

namespace DorneNia.Container
{
	/// <summary>
	/// Helper attribute to decorate type with defined interceptors.
	/// Interceptors are resolved automatically by IOC container - interceptors could have dependencies.
	/// Usage: [Interceptor(typeof(LoggingInterceptor)] 
	/// Is mostly helper annotation used by Service or similar annotation.
	/// </summary>
	public class InterceptorAttribute : Attribute
	{
		private readonly Type interceptorType;

		/// <summary>
		/// ServiceAttribute reads this attribute only from the implementation class itself, not
		/// from its base classes.
		/// </summary>
		public InterceptorAttribute(Type interceptorType)
		{
			this.interceptorType = interceptorType;
		}

		/// <summary>
		/// Gets assigned interceptor type.
		/// </summary>
		public Type InterceptorType
		{
			get { return interceptorType; }
		}
	}
}
