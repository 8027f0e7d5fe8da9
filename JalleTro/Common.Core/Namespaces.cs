// Namespaces of the shared library that some files import without using a type from them.

namespace Common.Core.CommunicationProtocol
{
}

namespace Common.Core.Device
{
}

namespace Common.Core.NHibernate
{
}

namespace Common.Core.Resources
{
}
