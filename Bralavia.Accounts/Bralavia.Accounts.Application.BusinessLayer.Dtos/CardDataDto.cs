// CardDataDto: the card data of an account a caller passes on.
using WELVOLIA.Common;

namespace Bralavia.Accounts.Application.BusinessLayer.Dtos
{
  public class CardDataDto
  {
    public Points CurrentPoints { get; set; }
  } // CardDataDto
}
