/*
 * Keeps service providers in a dictionary keyed by provider id, lists them and looks them up by
 * id.
 */
using SysaLix.Service;
using System;
using System.Collections.Generic;

namespace SysaLix.Service
{
    /// <summary>
    /// Read-only pairing of a Guid with a Type, set only through the constructor.
    /// </summary>
    public readonly struct ServiceProviderItem
    {
        public Guid Id { get; }
        public Type Type { get; }
        public ServiceProviderItem(Guid id, Type type)
        {
            Id = id;
            Type = type;
        }
    }
 
    public class ServiceRegistry : IServiceRegistry
    {
        private readonly Dictionary<string, IServiceProvider> _providers = new Dictionary<string, IServiceProvider>();
        /// <summary>
        /// A live view of the dictionary values, so later registrations show up in it.
        /// </summary>
        public IReadOnlyCollection<IServiceProvider> Providers => _providers.Values;
       
        public bool Register(IServiceProvider provider)
        {
            // Dictionary.Add throws on a duplicate or null id, so true is returned only for a
            // newly added id.
            _providers.Add(provider.ProviderInfo.Id, provider);
            return true;
        }
        
        public IServiceProvider GetProvider(string providerId)
        {
            // An unknown id gives null, not an exception.
            return _providers.TryGetValue(providerId, out var info) ? info : null;
        }
    }
}
