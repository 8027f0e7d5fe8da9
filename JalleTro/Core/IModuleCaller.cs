/*
 * Exposes a single dynamic call that takes a name plus JSON arguments.
 */
using Newtonsoft.Json.Linq;

namespace JalleTro.Core
{
    public interface IModuleCaller
    {
        object Call(string name, JArray args);
    }
}
