// Declares the namespace Bralavia.BlackList.Application.BusinessLayer.Dtos that CommonBlackListDelegates
// imports; the DTOs it uses stand in Bralavia.Accounts (accounts area).
namespace Bralavia.BlackList.Application.BusinessLayer.Dtos
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
