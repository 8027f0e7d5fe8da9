/*
 * Names a missing required bootstrap item under the code "M03003", storing the name in both
 * ItemName and Parameters.
 */
namespace JalleTro.Exceptions
{
    public class MissingBootstrapItemException : MagnumBootstrapException
    {
        public string ItemName { get; private set; }

        public MissingBootstrapItemException(string itemName) : base("003", $"Missing required bootstrap item '{itemName}'")
        {
            ItemName = itemName;
            Parameters = new[] {itemName};
        }

    }
}
