// Declares the namespace Bralavia.Taxes.Application.ExternalService.SplitService that Accounts.2 imports; it uses no type of it.
namespace Bralavia.Taxes.Application.ExternalService.SplitService
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
