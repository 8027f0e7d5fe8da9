using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    /// <summary>
    /// This represents something that have a 'formConditionalObject' attribute
    /// This is a requirement for any form element that wants to be supplied
    /// in the 'formConditions' list (for all Elderio models).
    /// </summary>
    public interface HasConditionalObject
	{
		ConditionalObjectModel ConditionalObject { get; set; }
	}
}
