// Declares the namespace WELVOLIA.Common.Entrances.BarredListExtended.Factory that ExcelBarredListRules imports; it uses no type of it (its model and
// factories stand in WELVOLIA.Common.Entrances.BarredListExtended).
namespace WELVOLIA.Common.Entrances.BarredListExtended.Factory
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
