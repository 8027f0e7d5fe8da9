namespace JalleTro.Engine.Interface
{
    /// <summary>
    /// An entity instance identified by its definition.
    /// </summary>
    public interface IDataEntity
    {
        /// <summary>
        /// Returns the string mandate for the uuid value of the entity definition.
        /// </summary>
        string DefinitionUuid { get; set; }

        /// <summary>
        /// Returns the entity definition name, mostly used to send feedbacks.
        /// </summary>
        string Name { get; set; }
    }
}
