using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace JalleTro.Engine
{
    #region Form, Section and Question element definitions

    #endregion Form, Section and Question element definitions
}
