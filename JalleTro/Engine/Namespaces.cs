// Namespaces that files import although nothing they use is declared in them; the extension
// methods they were meant for live with the classes they extend.
namespace JalleTro.Engine.Core
{
}

namespace JalleTro.Engine.Form
{
}

namespace JalleTro.Engine.Interface.Eligibility
{
}

namespace JalleTro.Engine.Evaluator.Dates
{
}

namespace JalleTro.Engine.Wrapper.Property
{
}

namespace JalleTro.Eninge.Evaluator
{
}

namespace JalleTro.Core.Extensions
{
}

namespace JalleTro.Core.Engine.Interface.Extension
{
}
