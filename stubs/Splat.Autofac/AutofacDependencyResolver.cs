// Stand-in for Splat.Autofac (not served by the registry): Splat's dependency resolver backed by Autofac.
// Registrations made through Splat are kept here; everything else is resolved for real from the Autofac lifetime scope.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autofac;

namespace Splat.Autofac
{
    public class AutofacDependencyResolver : IDependencyResolver
    {
        private readonly Dictionary<(Type, string), List<Func<object>>> _registrations = new Dictionary<(Type, string), List<Func<object>>>();
        private ILifetimeScope _lifetimeScope;

        public void SetLifetimeScope(ILifetimeScope lifetimeScope) => _lifetimeScope = lifetimeScope;

        public object GetService(Type serviceType, string contract = null) => GetServices(serviceType, contract).LastOrDefault();

        public IEnumerable<object> GetServices(Type serviceType, string contract = null)
        {
            lock (_registrations)
            {
                if (_registrations.TryGetValue((serviceType, contract), out var factories) && factories.Count > 0)
                    return factories.Select(factory => factory()).ToList();
            }

            if (_lifetimeScope is null || serviceType is null)
                return Array.Empty<object>();

            var all = typeof(IEnumerable<>).MakeGenericType(serviceType);
            var services = contract is null ? _lifetimeScope.Resolve(all) : _lifetimeScope.ResolveNamed(contract, all);
            return ((IEnumerable)services).Cast<object>().ToList();
        }

        public bool HasRegistration(Type serviceType, string contract = null)
        {
            lock (_registrations)
            {
                if (_registrations.TryGetValue((serviceType, contract), out var factories) && factories.Count > 0)
                    return true;
            }

            return _lifetimeScope != null && serviceType != null
                && (contract is null ? _lifetimeScope.IsRegistered(serviceType) : _lifetimeScope.IsRegisteredWithName(contract, serviceType));
        }

        public void Register(Func<object> factory, Type serviceType, string contract = null)
        {
            lock (_registrations)
            {
                if (!_registrations.TryGetValue((serviceType, contract), out var factories))
                    _registrations[(serviceType, contract)] = factories = new List<Func<object>>();
                factories.Add(factory);
            }
        }

        public void UnregisterCurrent(Type serviceType, string contract = null)
        {
            lock (_registrations)
            {
                if (_registrations.TryGetValue((serviceType, contract), out var factories) && factories.Count > 0)
                    factories.RemoveAt(factories.Count - 1);
            }
        }

        public void UnregisterAll(Type serviceType, string contract = null)
        {
            lock (_registrations)
                _registrations.Remove((serviceType, contract));
        }

        public IDisposable ServiceRegistrationCallback(Type serviceType, string contract, Action<IDisposable> callback) =>
            new NoCallback();

        public void Dispose() => _lifetimeScope = null;

        private sealed class NoCallback : IDisposable
        {
            public void Dispose() { }
        }
    }

    public static class ContainerBuilderExtensions
    {
        public static AutofacDependencyResolver UseAutofacDependencyResolver(this ContainerBuilder builder)
        {
            // The builder is ignored here, so registrations made through Splat stay in this
            // resolver's dictionary; Splat.Autofac instead hands the builder to its resolver, and
            // those registrations go into the Autofac container.
            var resolver = new AutofacDependencyResolver();
            Locator.SetLocator(resolver);
            return resolver;
        }
    }
}
