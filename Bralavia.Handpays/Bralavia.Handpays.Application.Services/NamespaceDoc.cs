// Declares the namespace that OperationUndo imports; the code holds no type of it.
namespace Bralavia.Handpays.Application.Services
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
