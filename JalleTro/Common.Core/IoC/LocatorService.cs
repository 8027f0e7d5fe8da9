using System;

namespace Common.Core.IoC
{
    /// <summary>
    /// Static access to the application's container, set once the services are registered.
    /// </summary>
    public static class LocatorService
    {
        public static IServiceLocator LocatorInstance { get; set; }

        public static T Instance<T>() where T : class
        {
            return LocatorInstance.Resolve<T>();
        }

        /// <summary>
        /// Null instead of an exception when no container is set yet or the type cannot be
        /// resolved, for callers that go on without the service.
        /// </summary>
        public static T GetInstanceSilent<T>() where T : class
        {
            var locator = LocatorInstance;
            if (locator == null)
            {
                return null;
            }

            try
            {
                return locator.Resolve<T>();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
