// ICardDataBusinessLogic: the texts of the card holder data.
using System;
using Bralavia.Constants.Legacy;

namespace Bralavia.Accounts.Application.BusinessLayer.CardData.Interfaces
{
  public interface ICardDataBusinessLogic
  {
    String GenderString(Int32 Gender);
    String MaritalStatusString(ACCOUNT_MARITAL_STATUS MaritalStatus);
  } // ICardDataBusinessLogic
}
