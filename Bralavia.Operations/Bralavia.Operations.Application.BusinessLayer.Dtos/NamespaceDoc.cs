// Declares the namespace Bralavia.Operations.Application.BusinessLayer.Dtos that GamingHallBL imports; it uses no type of it.
namespace Bralavia.Operations.Application.BusinessLayer.Dtos
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
