// Declares the namespace Bralavia.Taxes.Application.BusinessLayer.CountryTax.Dtos that CustomerPreferences imports; it uses no type of it.
namespace Bralavia.Taxes.Application.BusinessLayer.CountryTax.Dtos
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
