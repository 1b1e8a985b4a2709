// Stand-in for GalaSoft.MvvmLight.Ioc.SimpleIoc (MvvmLight is not served by the package registry): a small service
// container. A type is registered with a factory (or a class built through its constructor, whose parameters are
// resolved from the container), optionally under a key; GetInstance caches one instance per type and key, and a key
// that has no factory of its own gets a new instance from the type's default factory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaSoft.MvvmLight.Ioc
{
    public class SimpleIoc
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Type, Func<object>> _defaultFactories = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Tuple<Type, string>, Func<object>> _keyedFactories = new Dictionary<Tuple<Type, string>, Func<object>>();
        private readonly Dictionary<Tuple<Type, string>, object> _instances = new Dictionary<Tuple<Type, string>, object>();

        public static SimpleIoc Default { get; } = new SimpleIoc();

        public void Register<TClass>() where TClass : class
        {
            Register<TClass, TClass>();
        }

        public void Register<TInterface, TClass>() where TClass : class, TInterface
        {
            lock (_sync)
            {
                // Registering a type again here replaces its factory. MvvmLight's SimpleIoc throws
                // an InvalidOperationException when the type is already mapped to a different
                // class.
                _defaultFactories[typeof(TInterface)] = () => Construct(typeof(TClass));
            }
        }

        public void Register<TClass>(Func<TClass> factory) where TClass : class
        {
            lock (_sync)
            {
                _defaultFactories[typeof(TClass)] = factory;
            }
        }

        public void Register<TClass>(Func<TClass> factory, string key) where TClass : class
        {
            lock (_sync)
            {
                _keyedFactories[Tuple.Create(typeof(TClass), key)] = factory;
            }
        }

        public bool IsRegistered<T>()
        {
            lock (_sync)
            {
                return _defaultFactories.ContainsKey(typeof(T));
            }
        }

        public bool IsRegistered<T>(string key)
        {
            lock (_sync)
            {
                return _keyedFactories.ContainsKey(Tuple.Create(typeof(T), key));
            }
        }

        public T GetInstance<T>()
        {
            return (T)GetInstance(typeof(T), null);
        }

        public T GetInstance<T>(string key)
        {
            return (T)GetInstance(typeof(T), key);
        }

        public T GetInstanceWithoutCaching<T>()
        {
            return (T)FactoryFor(typeof(T), null)();
        }

        public T GetInstanceWithoutCaching<T>(string key)
        {
            return (T)FactoryFor(typeof(T), key)();
        }

        private object GetInstance(Type type, string key)
        {
            var id = Tuple.Create(type, key);
            Func<object> factory;
            lock (_sync)
            {
                object instance;
                if (_instances.TryGetValue(id, out instance))
                {
                    return instance;
                }
                factory = FactoryFor(type, key);
            }
            var created = factory();
            lock (_sync)
            {
                object instance;
                if (_instances.TryGetValue(id, out instance))
                {
                    return instance;
                }
                _instances.Add(id, created);
                return created;
            }
        }

        private Func<object> FactoryFor(Type type, string key)
        {
            lock (_sync)
            {
                Func<object> factory;
                if (key != null && _keyedFactories.TryGetValue(Tuple.Create(type, key), out factory))
                {
                    return factory;
                }
                if (_defaultFactories.TryGetValue(type, out factory))
                {
                    return factory;
                }
            }
            // An unregistered type throws InvalidOperationException here, while MvvmLight's
            // SimpleIoc throws an ActivationException with this message.
            throw new InvalidOperationException($"Type not found in cache: {type.FullName}{(key == null ? "" : " (key " + key + ")")}");
        }

        private object Construct(Type type)
        {
            // The stub takes the public constructor with the most parameters. MvvmLight uses the
            // single public constructor, or the one marked PreferredConstructor, and otherwise
            // throws.
            var constructor = type.GetConstructors().OrderBy(c => c.GetParameters().Length).Last();
            var arguments = constructor.GetParameters().Select(p => GetInstance(p.ParameterType, null)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
