// IIdentificationTypesController: gives the business logic of the identification (document) types an account holder can show.
using Bralavia.Accounts.Application.BusinessLayer.IdentificationTypes.Interfaces;

namespace Bralavia.Accounts.Application.Controllers.Interfaces
{
  public interface IIdentificationTypesController
  {
    IIdentificationTypesBusinessLogic IdentificationTypesBusinessLogic { get; }
  } // IIdentificationTypesController
}
