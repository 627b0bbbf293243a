namespace Bralavia.Drawings.Application.BusinessLayer.Dtos
{
  // AccountFlagsDto: an active flag of an account and how many the account holds.
  public class AccountFlagsDto
  {
    public int FlagCount { get; set; }
    public long FlagId { get; set; }
  } // AccountFlagsDto
}
