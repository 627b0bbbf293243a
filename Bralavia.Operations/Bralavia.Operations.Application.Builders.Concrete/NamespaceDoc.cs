// Declares the namespace Bralavia.Operations.Application.Builders.Concrete that PlaySessionCashOutUpdate imports; it uses no type of it.
namespace Bralavia.Operations.Application.Builders.Concrete
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
