/*
 * Result of checking an amount against a profile's limit; AmountLimit stays null when no positive
 * limit applies.
 */
namespace WELVOLIA.Common.Authorizations.Entities
{
  public class UserValidation
  {
      public long UserId { get; set; }

      public long ProfileId { get; set; }

      public decimal Amount { get; set; }

      public decimal? AmountLimit { get; set; }
      
      public bool IsValid { get; set; }
  }
}
