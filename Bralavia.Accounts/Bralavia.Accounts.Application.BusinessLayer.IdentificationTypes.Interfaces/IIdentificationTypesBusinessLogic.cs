// IIdentificationTypesBusinessLogic: the work on the identification (document) types an account holder can show.
namespace Bralavia.Accounts.Application.BusinessLayer.IdentificationTypes.Interfaces
{
  public interface IIdentificationTypesBusinessLogic
  {
  } // IIdentificationTypesBusinessLogic
}
