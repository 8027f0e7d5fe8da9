// Stand in for the Mono.Android namespaces Android.Widget and Android.Telephony: the module's files import
// them without using a type from them, so the namespaces only need to exist.
namespace Android.Widget
{
}

namespace Android.Telephony
{
}
