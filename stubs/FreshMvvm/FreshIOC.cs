// Stand-in for the FreshMvvm package's IoC container: registrations, singletons, and building unregistered
// concrete classes through their constructor with the most resolvable parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FreshMvvm
{
    public interface IRegisterOptions
    {
        IRegisterOptions AsSingleton();
    }

    public class FreshIOC
    {
        public static FreshIOC Container { get; } = new FreshIOC();

        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();

        public IRegisterOptions Register<TInterface, TImplementation>() where TImplementation : class, TInterface
        {
            lock (_registrations)
            {
                var registration = new Registration { Implementation = typeof(TImplementation) };
                _registrations[typeof(TInterface)] = registration;
                return registration;
            }
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            lock (_registrations)
            {
                if (!_registrations.TryGetValue(type, out var registration))
                {
                    return Build(type);
                }

                // A registration that is not marked AsSingleton builds a new instance on every
                // Resolve here. The real container's default for an interface registration is a
                // single shared instance.
                if (!registration.Singleton)
                {
                    return Build(registration.Implementation);
                }

                return registration.Instance ?? (registration.Instance = Build(registration.Implementation));
            }
        }

        private bool CanResolve(Type type) =>
            _registrations.ContainsKey(type) || (type.IsClass && !type.IsAbstract && type != typeof(string));

        private object Build(Type type)
        {
            if (!CanResolve(type))
            {
                throw new InvalidOperationException($"Cannot resolve {type.FullName}");
            }

            var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(c => !c.IsPrivate && c.GetParameters().All(p => CanResolve(p.ParameterType)))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault() ?? throw new InvalidOperationException($"No usable constructor on {type.FullName}");

            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        private class Registration : IRegisterOptions
        {
            public Type Implementation { get; set; }
            public bool Singleton { get; private set; }
            public object Instance { get; set; }

            public IRegisterOptions AsSingleton()
            {
                Singleton = true;
                return this;
            }
        }
    }
}
