/*
 * Declares a read-only contract that supplies one connection string as text.
 */
namespace Common.Core.DataAccess
{
    public interface IConnectionStringProvider
    {
        string ConnectionString { get; }
    }
}
