namespace Common.Core.Repositories
{
    /// <summary>
    /// Base of every stored row. Id is -1 until the row is inserted; the data access then lets
    /// the auto-increment key assign it.
    /// </summary>
    public abstract class Entity
    {
        public int Id { get; set; } = -1;

        public bool IsNew()
        {
            return Id == -1;
        }
    }
}
