/*
 * Checks a flyer code for an account against junket data, builds the user-facing message and
 * label, and later applies the junket to the account and produces its voucher. Validation loads a
 * JunketsBusinessLogic inside its own DB_TRX. The two-argument overload stores that object in the
 * BusinessLogic property, while the out overload hands it to the caller. ProcessJunketToAccount
 * and CreateVoucher read the property and run on the caller's SqlTransaction, so a loaded logic
 * object must be in the property before they run. When junkets are disabled, validation succeeds
 * without touching the database.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Constants.Legacy;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.Common.Interfaces;
using Bralavia.Vouchers.Application.Extensions;
using Bralavia.CommonExtended.Voucher.Application.Extensions;

namespace WELVOLIA.Common.Junkets
{
  public class JunketsShared
  {
    #region Attributes

    /// <summary>
    /// Shared state between validation and the later processing steps. It is set by the
    /// two-argument ValidateFlyerCode or by a caller through the setter.
    /// </summary>
    public JunketsBusinessLogic BusinessLogic { get; set; }

    #endregion

    #region Public methods
    /// <summary>
    /// The out parameter BusinessLogic shadows the property, so assignments in this method set only
    /// the out value and the property keeps whatever it held. The out value is null when junkets
    /// are disabled; otherwise it is the loaded logic object, whether or not the code was valid.
    /// </summary>
    public JunketsResponse ValidateFlyerCode(Int64? AccountId, String FlyerCode, out JunketsBusinessLogic BusinessLogic)
    {

      JunketsBusinessLogic _business_logic;
      JunketsResponse _result;

      _result = new JunketsResponse();
      _result.Success = true;

      BusinessLogic = null;

      // IF Junkets is off, return sucess
      if (!JunketsBusinessLogic.IsJunketsEnabled())
      {
        // Message and Label stay unset on this path, so callers get only Success.
        _result.Success = true;

        return _result;
      }

      _business_logic = new JunketsBusinessLogic();
      _business_logic.AccountId = AccountId;
      _business_logic.FlyerCode = FlyerCode;

      // The transaction is used only to read the junket data and is disposed when the block is
      // left, on both the error and the success paths.
      using (DB_TRX _db_trx = new DB_TRX((String)null))
      {
        // On false, ShowErrorMessage turns the logic object's ErrorFlyer value into text. The
        // object is still handed out so the caller can inspect it.
        if (!_business_logic.GetJunketData(_db_trx.SqlTransaction))
        {
          BusinessLogic = _business_logic;
          _result.Message = ShowErrorMessage(FlyerCode, BusinessLogic);
          _result.Success = false;
          _result.Label = Resource.String("STR_APP_GEN_MSG_ERROR");

          return _result;
        }

        BusinessLogic = _business_logic;

        _result.Message = ShowMessage(FlyerCode, BusinessLogic);
        _result.Label = Resource.String("STR_APP_GEN_MSG_INFORMATION");
        _result.Success = true;
      }
      return _result;
    } // ValidateFlyerCode

    /// <summary>
    /// Follows the same flow as the out overload but stores the loaded logic object in the
    /// property, which ProcessJunketToAccount and CreateVoucher then use. When junkets are
    /// disabled, the property is left as it was.
    /// </summary>
    public JunketsResponse ValidateFlyerCode(Int64? AccountId, String FlyerCode)
    {
      JunketsBusinessLogic _business_logic;
      JunketsResponse _result;

      _result = new JunketsResponse();
      _result.Success = true;

      // IF Junkets is off, return sucess
      if (!JunketsBusinessLogic.IsJunketsEnabled())
      {
        _result.Success = true;

        return _result;
      }

      _business_logic = new JunketsBusinessLogic();
      _business_logic.AccountId = AccountId;
      _business_logic.FlyerCode = FlyerCode;

      using (DB_TRX _db_trx = new DB_TRX((String)null))
      {
        if (!_business_logic.GetJunketData(_db_trx.SqlTransaction))
        {
          // This is set before the message is built because the one-argument ShowErrorMessage
          // reads the property.
          BusinessLogic = _business_logic;
          _result.Message = ShowErrorMessage(FlyerCode);
          _result.Success = false;
          _result.Label = Resource.String("STR_APP_GEN_MSG_ERROR");

          return _result;
        }

        BusinessLogic = _business_logic;

        _result.Message = ShowMessage(FlyerCode);
        _result.Label = Resource.String("STR_APP_GEN_MSG_INFORMATION");
        _result.Success = true;
      }

      return _result;

    } // ValidateFlyerCode

    /// <summary>
    /// Process's Junket's to account
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public bool ProcessJunketToAccount(Int64 OperationId, SqlTransaction SqlTrx)
    {
      // With junkets off, this returns true without reading BusinessLogic, so a null property
      // causes no problem here.
      if (!JunketsBusinessLogic.IsJunketsEnabled())
      {
        return true;
      }

      // Stored on the logic object before the two steps below run on it.
      BusinessLogic.OperationId = OperationId;

      // Flags are added before commissions. The first step that fails makes the method return
      // false without running the rest. Both steps run on the caller's transaction, and nothing is
      // committed here.
      if (!BusinessLogic.AddFlagsToAccount(SqlTrx))
      {
        return false;
      }
      
      if (!BusinessLogic.ProcessCommissionsCustomerAndEnrolled(SqlTrx))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Create and save the voucher
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="Card"></param>
    /// <param name="Mode"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public VoucherJunket CreateVoucher(Int64 OperationId, CardData Card, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode Mode, SqlTransaction SqlTrx)
    {
      // The voucher is built from the property's title, text and flyer code plus the card's
      // account info. There is no junket-enabled check here, so BusinessLogic must already be set.
      var oVoucherFactory = new WELVOLIA.Common.VoucherBusinessLogic.Factories.VoucherJunketFactory();

      VoucherJunket _voucher = new VoucherJunket(
        oVoucherFactory.Create( OperationId, Mode, Card.VoucherAccountInfo(false, null, false, -1), BusinessLogic.TitleVoucher, BusinessLogic.TextVoucher, BusinessLogic.FlyerCode, SqlTrx), 
        SqlTrx
        );

      // Only Print mode saves the voucher under OperationId; any other mode returns the voucher
      // unsaved.
      if (Mode == Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode.Print)
      {
        _voucher.Save(OperationId, SqlTrx);
      }

      return _voucher;

    } //CreateVoucher
    #endregion

    #region Private methods

    /// <summary>
    /// Show Error Message
    /// </summary>
    /// <param name="FlyerCode"></param>
    /// <returns></returns>
    private String ShowErrorMessage(String FlyerCode)
    {
      String _message;

      _message = String.Empty;

      // DATABASE_ERROR and any code not listed fall through to the generic read error. Only the
      // existing-flyer message leaves out the flyer code.
      switch (BusinessLogic.ErrorFlyer)
      {
        case Bralavia.Constants.Legacy.JunketsBusinessLogic.ErrorCode.FLYER_EXIST_BUT_USED:
          _message = Resource.String("STR_APP_JUNKET_MSG_WARNING_ALREDY_USED", FlyerCode);
          break;

        case Bralavia.Constants.Legacy.JunketsBusinessLogic.ErrorCode.FLYER_EXIST_BUT_EXPIRED:
          _message = Resource.String("STR_APP_JUNKET_MSG_WARNING_EXPIRED", FlyerCode);
          break;

        case Bralavia.Constants.Legacy.JunketsBusinessLogic.ErrorCode.FLYER_NOT_EXIST:
          _message = Resource.String("STR_APP_JUNKET_MSG_WARNING_NOT_EXIST", FlyerCode);
          break;

        case Bralavia.Constants.Legacy.JunketsBusinessLogic.ErrorCode.FLYER_EXIST_BUT_CUSTOMER_HAVE_FLYER:
          _message = Resource.String("STR_APP_JUNKET_MSG_WARNING_HAS_EXISTING_FLYER");
          break;

        case Bralavia.Constants.Legacy.JunketsBusinessLogic.ErrorCode.DATABASE_ERROR:
        default:
          _message = Resource.String("STR_APP_GEN_ERROR_DATABASE_ERROR_READING");
          break;
      }

      return _message;

    } // ShowErrorMessage

    /// <summary>
    /// Show Message 
    /// </summary>
    /// <param name="FlyerCode"></param>
    /// <returns></returns>
    private String ShowMessage(String FlyerCode)
    {
      String _message;

      // For example, a valid code with TextPopUp set yields the valid-code text, a line break,
      // then TextPopUp. When TextPopUp is null or empty, only the first line is returned.
      _message = Resource.String("STR_APP_JUNKET_MSG_VALID_FLYER_CODE", FlyerCode);

      if (!String.IsNullOrEmpty(BusinessLogic.TextPopUp))
      {
        _message = _message + Environment.NewLine + BusinessLogic.TextPopUp;
      }

      return _message;
    } // ShowMessage

    /// <summary>
    /// Show Error Message
    /// </summary>
    /// <param name="FlyerCode"></param>
    /// <returns></returns>
    private String ShowErrorMessage(String FlyerCode, JunketsBusinessLogic BusinessLogic)
    {
      String _message;

      _message = String.Empty;

      // The parameter shadows the property, so this reads the passed object, which lets the out
      // overload build messages without setting the property.
      switch (BusinessLogic.ErrorFlyer)
      {
        case Bralavia.Constants.Legacy.JunketsBusinessLogic.ErrorCode.FLYER_EXIST_BUT_USED:
          _message = Resource.String("STR_APP_JUNKET_MSG_WARNING_ALREDY_USED", FlyerCode);
          break;

        case Bralavia.Constants.Legacy.JunketsBusinessLogic.ErrorCode.FLYER_EXIST_BUT_EXPIRED:
          _message = Resource.String("STR_APP_JUNKET_MSG_WARNING_EXPIRED", FlyerCode);
          break;

        case Bralavia.Constants.Legacy.JunketsBusinessLogic.ErrorCode.FLYER_NOT_EXIST:
          _message = Resource.String("STR_APP_JUNKET_MSG_WARNING_NOT_EXIST", FlyerCode);
          break;

        case Bralavia.Constants.Legacy.JunketsBusinessLogic.ErrorCode.FLYER_EXIST_BUT_CUSTOMER_HAVE_FLYER:
          _message = Resource.String("STR_APP_JUNKET_MSG_WARNING_HAS_EXISTING_FLYER");
          break;

        case Bralavia.Constants.Legacy.JunketsBusinessLogic.ErrorCode.DATABASE_ERROR:
        default:
          _message = Resource.String("STR_APP_GEN_ERROR_DATABASE_ERROR_READING");
          break;
      }

      return _message;

    } // ShowErrorMessage

    /// <summary>
    /// Show Message 
    /// </summary>
    /// <param name="FlyerCode"></param>
    /// <returns></returns>
    private String ShowMessage(String FlyerCode, JunketsBusinessLogic BusinessLogic)
    {
      String _message;

      _message = Resource.String("STR_APP_JUNKET_MSG_VALID_FLYER_CODE", FlyerCode);

      // This reads the passed object rather than the property, for the same reason as the
      // two-argument ShowErrorMessage.
      if (!String.IsNullOrEmpty(BusinessLogic.TextPopUp))
      {
        _message = _message + Environment.NewLine + BusinessLogic.TextPopUp;
      }

      return _message;
    } // ShowMessage

    #endregion
  }
}
