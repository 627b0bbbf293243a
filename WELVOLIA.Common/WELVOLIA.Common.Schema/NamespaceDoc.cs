// Declares the namespace that the OCL request definitions import; the code holds no type of it.
namespace WELVOLIA.Common.Schema
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
