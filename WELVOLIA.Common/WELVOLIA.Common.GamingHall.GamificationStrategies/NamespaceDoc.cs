// Declares the namespace WELVOLIA.Common.GamingHall.GamificationStrategies that NEW_COLLECTION_GUI.cage imports; it uses no type of it.
namespace WELVOLIA.Common.GamingHall.GamificationStrategies
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
