using System;
using Microsoft.Extensions.DependencyInjection;
using RennoRen.Services.UI.Interface;

namespace RennoRen.Helper
{
    public class IocHelper
    {
        static ServiceCollection serviceCollection;

        /// <summary>
        /// Must run before GetService; until then Services is null. Every registered service type
        /// is resolved here, in registration order, and IBaseUIService instances get Init called.
        /// If a type is registered twice, both lookups return the same last registration.
        /// </summary>
        public static void Init(ServiceCollection oneServiceCollection)
        {
            serviceCollection = oneServiceCollection;

            Services = serviceCollection.BuildServiceProvider();

            foreach (var sevice in serviceCollection)
            {
                var instance = Services.GetService(sevice.ServiceType);

                if (instance is IBaseUIService service)
                {
                    service.Init();
                }
            }
        }

        public static T GetService<T>()
        {
            return Services.GetService<T>();
        }

        public static IServiceProvider Services { get; private set; }
    }
}
