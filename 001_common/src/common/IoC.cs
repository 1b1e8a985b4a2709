using System;
using GalaSoft.MvvmLight.Ioc;

namespace common
{
    /// <summary>
    /// The service locator of the library and the programs over it: registrations and instances live in
    /// <see cref="SimpleIoc.Default"/>, so code that asks SimpleIoc directly sees the same services.
    /// A keyed Get gives one instance per key; GetInstanceWithoutCaching a new one on each call.
    /// </summary>
    public static class IoC
    {
        private static SimpleIoc Container => SimpleIoc.Default;

        public static void Register<TClass>() where TClass : class
        {
            Container.Register<TClass>();
        }

        public static void Register<TInterface, TClass>() where TClass : class, TInterface
        {
            Container.Register<TInterface, TClass>();
        }

        public static void Register<T>(Func<T> factory) where T : class
        {
            Container.Register(factory);
        }

        public static void Register<T>(Func<T> factory, string key) where T : class
        {
            Container.Register(factory, key);
        }

        public static bool IsRegistered<T>()
        {
            return Container.IsRegistered<T>();
        }

        public static bool IsRegistered<T>(string key)
        {
            return Container.IsRegistered<T>(key);
        }

        public static T Get<T>()
        {
            return Container.GetInstance<T>();
        }

        public static T Get<T>(string key)
        {
            return Container.GetInstance<T>(key);
        }

        public static T GetInstanceWithoutCaching<T>()
        {
            return Container.GetInstanceWithoutCaching<T>();
        }

        public static T GetInstanceWithoutCaching<T>(string key)
        {
            return Container.GetInstanceWithoutCaching<T>(key);
        }
    }
}
