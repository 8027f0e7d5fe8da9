/*
 * Adds a read-only Key string to the connection string provider contract.
 */
namespace Common.Core.DataAccess
{
    public interface ICipherConnectionStringProvider : IConnectionStringProvider
    {
        string Key { get; }
    }
}
