// Stand-in for XLabs' service resolver and device info (XLabs.Ioc, XLabs.Platform.Device). The phone
// stand-in (host) gives the resolver that answers for its device.
using System;

namespace XLabs.Ioc
{
    public static class Resolver
    {
        private static Func<Type, object> resolver;

        public static void SetResolver(Func<Type, object> resolve)
        {
            resolver = resolve;
        }

        public static T Resolve<T>() where T : class
        {
            if (resolver == null)
            {
                throw new InvalidOperationException("No resolver has been set.");
            }
            return (T)resolver(typeof(T));
        }
    }
}

namespace XLabs.Platform.Device
{
    public interface IDevice
    {
        IDisplay Display { get; }
    }

    public interface IDisplay
    {
        // Horizontal dots per inch of the screen.
        double Xdpi { get; }
    }
}
