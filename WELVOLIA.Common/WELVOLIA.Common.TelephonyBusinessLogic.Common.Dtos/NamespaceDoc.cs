// Declares the namespace WELVOLIA.Common.TelephonyBusinessLogic.Common.Dtos that Cashier.5 imports; it uses no type of it.
namespace WELVOLIA.Common.TelephonyBusinessLogic.Common.Dtos
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
