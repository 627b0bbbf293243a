/*
 * Loads the account-movement field configuration through the injected DAO and, on request, expands
 * it for scanned documents. Each row whose group is Documents is followed by two hidden
 * ScannedDocs copies, one for the image and one for the expiration date. Any exception is logged
 * and turns into an empty list, so callers never see the failure directly.
 */
using System.Collections.Generic;
using WELVOLIA.Common.AccountMovements.Interface;
using Bralavia.Logger;

namespace WELVOLIA.Common.AccountMovements
{
  public class AccountMovementBusiness : IAccountMovementBusiness
  {
    readonly IAccountMovementDao _accountMovementDAO;

    public AccountMovementBusiness(IAccountMovementDao accountMovementDAO)
    {
      _accountMovementDAO = accountMovementDAO;
    }

    public List<AccountMovementConfigurationDto> GetAccountMovementConfiguration(bool includeScannedDocuments)
    {
      try
      {
        List<AccountMovementConfigurationDto> _lst = _accountMovementDAO.GetAccountMovementConfiguration();
        // Example: DAO rows Main, Documents(Passport), Main give five rows in this order: Main,
        // Documents(Passport), ScannedDocs "Passport (Image)", ScannedDocs "Passport (Expiration
        // Date)", Main.
        if (includeScannedDocuments)
        {
          List<AccountMovementConfigurationDto> _lstAux = new List<AccountMovementConfigurationDto>();
          foreach (AccountMovementConfigurationDto _dto in _lst)
          {
            _lstAux.Add(_dto);
            // This is a case-sensitive string match on the group name, not a comparison with the
            // GroupDescription enum.
            if (_dto.GroupDescription == "Documents")
            {
              _lstAux.Add(new AccountMovementConfigurationDto
              {
                CashierControlName = _dto.CashierControlName,
                DocumentId = _dto.DocumentId,
                GroupDescription = "ScannedDocs",
                GuiControlName = _dto.GuiControlName,
                MovementTypeCreate = _dto.MovementTypeCreate,
                MovementTypeUpdate = _dto.MovementTypeUpdate,
                Nls = _dto.Nls,
                NlsConcat = _dto.NlsConcat,
                ParamaterName = _dto.ParamaterName + " (Image)",
                StaticName = _dto.StaticName,
                Visible = false
              });
              _lstAux.Add(new AccountMovementConfigurationDto
              {
                CashierControlName = _dto.CashierControlName,
                DocumentId = _dto.DocumentId,
                GroupDescription = "ScannedDocs",
                GuiControlName = _dto.GuiControlName,
                MovementTypeCreate = _dto.MovementTypeCreate,
                MovementTypeUpdate = _dto.MovementTypeUpdate,
                Nls = _dto.Nls,
                NlsConcat = _dto.NlsConcat,
                ParamaterName = _dto.ParamaterName + " (Expiration Date)",
                StaticName = _dto.StaticName,
                Visible = false
              });
            }
          }
          return _lstAux;
        }
        return _lst;
      }
      catch (System.Exception _ex)
      {
        Log.Exception(_ex);
        // An empty list, not null, is also what comes back when the DAO call itself throws.
        return new List<AccountMovementConfigurationDto>();
      }
    }
  }
}
