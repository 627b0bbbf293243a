using System;

namespace Bralavia.Drawings.Application.BusinessLayer.Dtos
{
  // GenerateTicketsAccountInfoDto: the account data that decides which draws and how many tickets an account gets.
  public class GenerateTicketsAccountInfoDto
  {
    public DateTime AccountCreationDate { get; set; }
    public long AccountId { get; set; }
    public int CardLevel { get; set; }
    public DateTime HolderBirthday { get; set; }
    public int HolderGender { get; set; }
    public bool HolderIsVip { get; set; }
    public string HolderName { get; set; }
    public int HolderNationality { get; set; }
    public long PlaySessionId { get; set; }
  } // GenerateTicketsAccountInfoDto
}
