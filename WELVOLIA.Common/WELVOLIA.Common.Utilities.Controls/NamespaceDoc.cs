// Declares the namespace WELVOLIA.Common.Utilities.Controls that ImportFromExcel imports; it uses no type of it.
namespace WELVOLIA.Common.Utilities.Controls
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
