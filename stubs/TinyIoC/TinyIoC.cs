using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
    /// <summary>
    /// Stands in for TinyIoC's TinyIoCContainer, with the registrations Bootstraper makes. As in TinyIoC:
    /// an interface or abstract type registered with an implementation is a singleton, a concrete type
    /// registered as itself gives a new instance on each resolve (AsSingleton changes either to a
    /// singleton), an instance registration gives that instance, and a factory is called on each
    /// resolve. A new registration of a type replaces the old one. Resolve builds a type through the
    /// public constructor with the most parameters that the container can fill, and builds unregistered
    /// concrete types the same way.
    /// </summary>
    public sealed class TinyIoCContainer
    {
        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        private readonly ConcurrentDictionary<Type, Registration> registrations = new ConcurrentDictionary<Type, Registration>();

        public RegisterOptions Register<RegisterType>(RegisterType instance)
            where RegisterType : class
        {
            return Add(typeof(RegisterType), null, new Registration(c => instance, false));
        }

        public RegisterOptions Register<RegisterType>(Func<TinyIoCContainer, NamedParameterOverloads, RegisterType> factory)
            where RegisterType : class
        {
            return Add(typeof(RegisterType), null, new Registration(c => factory(c, new NamedParameterOverloads()), false));
        }

        public RegisterOptions Register<RegisterType>()
            where RegisterType : class
        {
            return Add(typeof(RegisterType), typeof(RegisterType), ForImplementation(typeof(RegisterType), false));
        }

        public RegisterOptions Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            var singleton = typeof(RegisterType).IsInterface || typeof(RegisterType).IsAbstract;
            return Add(typeof(RegisterType), typeof(RegisterImplementation), ForImplementation(typeof(RegisterImplementation), singleton));
        }

        public ResolveType Resolve<ResolveType>()
            where ResolveType : class
        {
            return (ResolveType)Resolve(typeof(ResolveType));
        }

        private RegisterOptions Add(Type registerType, Type implementation, Registration registration)
        {
            registrations[registerType] = registration;
            return new RegisterOptions(this, registerType, implementation);
        }

        private Registration ForImplementation(Type implementation, bool singleton)
        {
            return new Registration(c => c.Construct(implementation), singleton);
        }

        private object Resolve(Type type)
        {
            if (registrations.TryGetValue(type, out var registration))
                return registration.GetObject(this);

            if (IsConstructible(type))
                return Construct(type);

            throw new TinyIoCResolutionException(type);
        }

        private object Construct(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(CanConstruct);
            if (constructor == null)
                throw new TinyIoCResolutionException(type);

            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException ex)
            {
                throw new TinyIoCResolutionException(type, ex.InnerException);
            }
        }

        private bool CanResolve(Type type)
        {
            return registrations.ContainsKey(type) || IsConstructible(type) && type.GetConstructors().Any(CanConstruct);
        }

        private bool CanConstruct(ConstructorInfo constructor)
        {
            return constructor.GetParameters().All(p => CanResolve(p.ParameterType));
        }

        private static bool IsConstructible(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string);
        }

        private void MakeSingleton(Type registerType, Type implementation)
        {
            registrations[registerType] = ForImplementation(implementation, true);
        }

        private sealed class Registration
        {
            private readonly Func<TinyIoCContainer, object> create;
            private readonly bool singleton;
            private readonly object padlock = new object();
            private object instance;

            public Registration(Func<TinyIoCContainer, object> create, bool singleton)
            {
                this.create = create;
                this.singleton = singleton;
            }

            public object GetObject(TinyIoCContainer container)
            {
                if (!singleton)
                    return create(container);

                lock (padlock)
                {
                    return instance ?? (instance = create(container));
                }
            }
        }

        public sealed class RegisterOptions
        {
            private readonly TinyIoCContainer container;
            private readonly Type registerType;
            private readonly Type implementation;

            internal RegisterOptions(TinyIoCContainer container, Type registerType, Type implementation)
            {
                this.container = container;
                this.registerType = registerType;
                this.implementation = implementation;
            }

            /// <summary>
            /// As in TinyIoC, an instance or factory registration cannot be made a singleton.
            /// </summary>
            public RegisterOptions AsSingleton()
            {
                if (implementation == null)
                    throw new InvalidOperationException($"Cannot convert the registration of {registerType.FullName} to a singleton");

                container.MakeSingleton(registerType, implementation);
                return this;
            }
        }
    }

    /// <summary>
    /// Stands in for TinyIoC's NamedParameterOverloads: named constructor arguments handed to a factory.
    /// </summary>
    public sealed class NamedParameterOverloads : Dictionary<string, object>
    {
    }

    /// <summary>
    /// Stands in for TinyIoC's TinyIoCResolutionException.
    /// </summary>
    public class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type)
            : base($"Unable to resolve type: {type.FullName}")
        {
        }

        public TinyIoCResolutionException(Type type, Exception innerException)
            : base($"Unable to resolve type: {type.FullName}", innerException)
        {
        }
    }
}
