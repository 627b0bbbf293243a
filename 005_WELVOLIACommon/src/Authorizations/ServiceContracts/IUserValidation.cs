/*
 * Service contract that checks an amount against one profile and returns a UserValidation.
 */
using WELVOLIA.Common.Authorizations.Entities;

namespace WELVOLIA.Common.Authorizations.ServiceContracts
{
  public interface IUserValidation
  {
    UserValidation ValidAmount(long profileId, decimal amount);
  }
}
