// Declares the namespace Bralavia.Operations.Application.Converter that OperationUndo.5 imports; it uses no type of it.
namespace Bralavia.Operations.Application.Converter
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
