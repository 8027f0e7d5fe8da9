/*
 * Lists data model entity levels, from Case at zero to LifeProperty.
 */
namespace JalleTro.Engine.Wrapper
{
    public enum DataModelEntityType
    {
        Case = 0,
        Life = 1,
        Product = 2,
        Benefit = 3,
        LifeProperty = 4
    }
}
