namespace Common.Core.IoC
{
    /// <summary>
    /// The container behind LocatorService; Resolve throws when it cannot build the type.
    /// </summary>
    public interface IServiceLocator
    {
        T Resolve<T>() where T : class;
    }
}
