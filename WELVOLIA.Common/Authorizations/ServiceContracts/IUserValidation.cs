/*
 * Contract that checks an amount for one profile and ISO code, and returns a UserValidation
 * result.
 */
using WELVOLIA.Common.Authorizations.Entities;
namespace WELVOLIA.Common.Authorizations.ServiceContracts
{
  public interface IUserValidation
  {
    UserValidation ValidAmount(long profileId, decimal amount, string isoCode);
  }
}
