using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Form element property whose Name can be read and written, while its Type is read-only.
    /// </summary>
    public interface IHostFormElementProperty
    {
        HostFormElementPropertyName Name { set; get; }

        HostElementPropertyType Type { get; }
    }
}
