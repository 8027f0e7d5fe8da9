namespace Common.Core
{
    /// <summary>
    /// Creates the application's tables and erases the stored data.
    /// </summary>
    public interface IDbManager
    {
        void Setup();

        void Erase();
    }
}
