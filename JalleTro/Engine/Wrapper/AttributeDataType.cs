namespace JalleTro.Engine.Wrapper
{
    //These are values returned from LM class AttributeDataType so they must be semantically the same
    public enum AttributeDataType
    {
        String = 0,
        Date = 1,
        PartialDate = 2,
        Integer = 3,
        Decimal = 4,
        Reference = 5
    }
}
