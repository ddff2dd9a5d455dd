// Stand-in for the Common Service Locator's IServiceLocator.
namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>Hands out the services that a container was set up to make.</summary>
    public interface IServiceLocator
    {
        TService GetInstance<TService>();
    }
}
