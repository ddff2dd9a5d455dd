// Stand-in for the Enterprise Library's container, which makes the blocks' objects from a configuration source.
using System;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ContainerModel;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public static class EnterpriseLibraryContainer
    {
        /// <summary>A container that makes each service from the section of the source that can make it.</summary>
        public static IServiceLocator CreateDefaultContainer(IConfigurationSource configurationSource)
        {
            return new ConfigurationSourceContainer(configurationSource);
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ContainerModel
{
    /// <summary>A configuration section that makes the objects of its block.</summary>
    public interface ITypeRegistrationsProvider
    {
        bool CanCreate(Type serviceType);

        object Create(Type serviceType);
    }

    /// <summary>Makes services from the sections of a configuration source.</summary>
    public class ConfigurationSourceContainer : IServiceLocator
    {
        private readonly IConfigurationSource _source;

        public ConfigurationSourceContainer(IConfigurationSource source)
        {
            _source = source;
        }

        public TService GetInstance<TService>()
        {
            ITypeRegistrationsProvider provider = _source.Sections
                .OfType<ITypeRegistrationsProvider>()
                .FirstOrDefault(x => x.CanCreate(typeof(TService)));
            if (provider == null)
            {
                throw new InvalidOperationException("The configuration source has no section that makes " + typeof(TService).FullName + ".");
            }
            return (TService)provider.Create(typeof(TService));
        }
    }
}
