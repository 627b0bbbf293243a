// Declares the namespace Bralavia.Taxes.Application.BusinessLayer.CountryTax.Dto that CustomerPreferences imports; it uses no type of it.
namespace Bralavia.Taxes.Application.BusinessLayer.CountryTax.Dto
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
