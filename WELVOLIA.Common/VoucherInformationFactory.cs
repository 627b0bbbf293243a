/*
 * Builds and fills a single voucher-information object of type T for the current cashier. The
 * short Create overloads only supply defaults (operation id 0, NOT_SET operation code, NotSet
 * voucher type), check whether the current cashier session is a gaming table, and build the
 * cashier information before handing off to the full overload. The full overload resets the
 * voucher id, copies its arguments, and fills user, mobile-bank, currency, sequence and printer
 * data in a fixed order. The factory holds one instance, so every Create call mutates and returns
 * that same object.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Enums;
using Bralavia.Handpays.Application.Controllers;
using Bralavia.Handpays.Application.Controllers.Interfaces;
using Bralavia.Logger;
using Bralavia.Permissions.Application.BusinessLayer.Dtos;
using Bralavia.Permissions.Application.Controllers;
using Bralavia.Permissions.Application.Controllers.Interfaces;
using Bralavia.Vouchers.Application;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;

namespace WELVOLIA.Common
{
  /// <summary>
  /// The new() constraint lets the parameterless constructor create the instance that all Create
  /// calls fill.
  /// </summary>
  public abstract class VoucherInformationFactory<T> where T: VoucherInformation, new()
  {

    #region Public methods

    /// <summary>
    /// The internal setter means only this assembly can swap the instance that Create fills and
    /// returns.
    /// </summary>
    public T VoucherInformation { get; internal set; }

    public VoucherInformationFactory() : this(new T())
    {
    }

    /// <summary>
    /// Lets a caller supply an existing object to be filled instead of a new one.
    /// </summary>
    public VoucherInformationFactory(T voucherInformation)
    {
      this.VoucherInformation = voucherInformation;
    }

    protected virtual T Create(Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, SqlTransaction sqlTransaction)
    {
      // Arguments are evaluated left to right, so the gaming-table check runs before
      // CreateCashier. CreateCashier itself writes UserInfo and CashierInformation onto the object
      // before the full overload runs.
      return this.Create(0, mode, OperationCode.NOT_SET, Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType.NotSet, Cashier.IsUserGamingTable(CommonCashierInformation.CashierSessionInfo(), sqlTransaction), this.CreateCashier(sqlTransaction));
    }

    protected virtual T Create(long operationId, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, SqlTransaction sqlTransaction)
    {
      return this.Create(operationId, mode, OperationCode.NOT_SET, Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType.NotSet, Cashier.IsUserGamingTable(CommonCashierInformation.CashierSessionInfo(), sqlTransaction), this.CreateCashier(sqlTransaction));
    }

    protected virtual T Create(long operationId, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, OperationCode operationCode, SqlTransaction sqlTransaction)
    {
      return this.Create( operationId, mode, operationCode, Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType.NotSet, Cashier.IsUserGamingTable(CommonCashierInformation.CashierSessionInfo(), sqlTransaction), this.CreateCashier(sqlTransaction));
    }

    protected virtual T Create(Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType cashierVoucherType, SqlTransaction sqlTransaction)
    {
      return this.Create(0, mode, OperationCode.NOT_SET, cashierVoucherType, Cashier.IsUserGamingTable(CommonCashierInformation.CashierSessionInfo(), sqlTransaction), this.CreateCashier(sqlTransaction));
    }

    protected virtual T Create(Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, OperationCode operationCode, Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType cashierVoucherType, SqlTransaction sqlTransaction)
    {
      return this.Create(0, mode, operationCode, cashierVoucherType, Cashier.IsUserGamingTable(CommonCashierInformation.CashierSessionInfo(), sqlTransaction), this.CreateCashier(sqlTransaction));
    }

    protected virtual T Create(Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, OperationCode operationCode, SqlTransaction sqlTransaction)
    {
      return this.Create(0, mode, operationCode, Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType.NotSet, Cashier.IsUserGamingTable(CommonCashierInformation.CashierSessionInfo(), sqlTransaction), this.CreateCashier(sqlTransaction));
    }

    protected virtual T Create(long operationId, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType cashierVoucherType, SqlTransaction sqlTransaction)
    {
      return this.Create(operationId, mode, OperationCode.NOT_SET, cashierVoucherType, Cashier.IsUserGamingTable(CommonCashierInformation.CashierSessionInfo(), sqlTransaction), this.CreateCashier(sqlTransaction));
    }

    protected virtual T Create(long operationId, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, OperationCode operationCode, Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType cashierVoucherType, SqlTransaction sqlTransaction)
    {
      return this.Create(operationId, mode, operationCode, cashierVoucherType, Cashier.IsUserGamingTable(CommonCashierInformation.CashierSessionInfo(), sqlTransaction), this.CreateCashier(sqlTransaction));
    }

    /// <summary>
    /// Order matters: CashierInformation must be assigned before CreateMobileBankInformation, which
    /// copies that reference into the mobile-bank data. The object returned is the factory's own
    /// instance, not a copy.
    /// </summary>
    protected virtual T Create(long operationId, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, OperationCode operationCode, Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType cashierVoucherType, bool isUserGamingTable, CashierInformation cashierInformation)
    {
      // Reset to 0 on each call so that a reused object does not carry an earlier voucher id.
      this.VoucherInformation.VoucherId = 0;
      this.VoucherInformation.OperationId = operationId;
      this.VoucherInformation.Mode = mode;
      this.VoucherInformation.OperationCode = operationCode;
      this.VoucherInformation.CashierVoucherType = cashierVoucherType;
      this.VoucherInformation.IsUserGamingTable = isUserGamingTable;
      this.VoucherInformation.IsDefaultPaymentTicketMode = WELVOLIA.CommonA.PaymentTicket.GetPaymentTicketMode() == WELVOLIA.CommonA.PaymentTicket.PaymentTicketMode.Default;
      // Builds a new UserInfo from the current cashier user. This is a separate object from the
      // one CashierInformation was built around in CreateCashier.
      this.CreateUserInfo(isUserGamingTable);
      this.VoucherInformation.CashierInformation = cashierInformation;
      this.CreateMobileBankInformation();
      this.CreateCurrencies(); 
      this.CreateDelegates();
      // A fresh printer factory is made on every call, and only its printer name is kept.
      this.VoucherInformation.PrinterName = new VoucherPrinterFactory<T>().Create().PrinterName;
      return this.VoucherInformation;
    }

    #endregion

    #region Private methods

    private void CreateUserInfo(bool isUserGamingTable)
    {
      this.VoucherInformation.UserInfo = new UserInfo(CommonCashierInformation.UserId, CommonCashierInformation.UserName)
      {
        IsUserGamingTable = isUserGamingTable
      };
    }

    private CashierInformation CreateCashier(SqlTransaction sqlTransaction)
    {
      int systemUserId;
      string systemUserName;
      // If no SYS_PROMOBOX system user is found, the cashier is built with id 0 and an empty name
      // instead of failing.
      if (!Cashier.GetSystemUser(GU_USER_TYPE.SYS_PROMOBOX, sqlTransaction, out systemUserId, out systemUserName))
      {
        systemUserId = 0;
        systemUserName = String.Empty;
      }

      // UserInfo is built here for the current user on every call, because this runs before the main
      // Create fills it and a reused factory would otherwise keep the previous call's user.
      this.CreateUserInfo(Cashier.IsUserGamingTable(CommonCashierInformation.CashierSessionInfo(), sqlTransaction));

      // CurrentIsoCodeIsNacional is nullable, and .Value throws InvalidOperationException when it
      // has no value. The venue is looked up from the terminal id inside the caller's transaction.
      this.VoucherInformation.CashierInformation = new CashierInformation(this.VoucherInformation.UserInfo)
      {
        AuthorizedByUserId = CommonCashierInformation.AuthorizedByUserId,
        AuthorizedByUserName = CommonCashierInformation.AuthorizedByUserName,
        SessionId = CommonCashierInformation.SessionId,
        TerminalId = (int) CommonCashierInformation.TerminalId,
        TerminalName = CommonCashierInformation.TerminalName,
        VenueId = SharedFunctions.GetVenueID((int) CommonCashierInformation.TerminalId, sqlTransaction),
        SystemUserId = systemUserId,
        SystemUserName = systemUserName,
        IsGamingTable = Cage.IsGamingTable(CommonCashierInformation.CashierSessionInfo().CashierSessionId),
        CurrentIsoCode = CommonCashierInformation.CurrentIsoCode,
        CurrentIsoCodeIsNacional = CommonCashierInformation.CurrentIsoCodeIsNacional.Value
      };

      return this.VoucherInformation.CashierInformation;
    }

    private void CreateMobileBankInformation()
    {
      IUserLoginController userLoginController = new UserLoginController(Log.GetLogger());
      UserInfoDto userInfoDto = new UserInfoDto();
      ResponseDto<UserInfoDto> response = new ResponseDto<UserInfoDto>();

      // The database lookup runs only outside the center. Otherwise the default response and the
      // empty DTO created above are used unchanged.
      if (!WELVOLIA.CommonA.Misc.IsCenter())
      {
        // Opens a separate local transaction just for this read and disposes it straight after,
        // independent of any caller transaction.
        using (DB_TRX dbTrx = new DB_TRX(Bralavia.CommonExtended.LocalPaymentSystem.GetConnectionIdentifier()))
        {
          response = userLoginController.UserLoginBusinessLogic.GetUserIfExistInDbByMobileBankId(CommonCashierInformation.MobileBankId, dbTrx.SqlTransaction);
        }
        userInfoDto = response.DataOut;
      }

      UserInfo userInfo = null;

      // A failed response or a null DataOut leaves userInfo null, so HasUserInfo is false.
      if (response.Success && userInfoDto != null)
      {
        userInfo = new UserInfo(userInfoDto.UserId, userInfoDto.UserName) { FullName = userInfoDto.FullName };
      }

      this.VoucherInformation.MobileBankInformation =
        new MobileBankInformation(CommonCashierInformation.MobileBankId, MobileBankConfig.IsMobileBankLinkedToADevice)
        {
          CashierInformation = this.VoucherInformation.CashierInformation,
          MobileBankUserName = CommonCashierInformation.MobileBankUserName,
          UserInfo = userInfo,
          HasUserInfo = userInfo != null,
          GpGetRegisterShortfallOnDeposit = MobileBank.GP_GetRegisterShortfallOnDeposit()
        };
    }
    
    private void CreateCurrencies()
    {
      List<CurrencyExchangeType> allowedCurrenciesTypes = new List<CurrencyExchangeType>();
      List<WELVOLIA.CommonA.CurrencyExchange> allowedCurrencies = null;
      WELVOLIA.CommonA.CurrencyExchange national = null;

      // Only plain currency exchange types are requested.
      allowedCurrenciesTypes.Add(CurrencyExchangeType.CURRENCY);

      WELVOLIA.CommonA.CurrencyExchange.GetAllowedCurrencies(true, allowedCurrenciesTypes, false, false, false, false, out national, out allowedCurrencies);

      // Replaced rather than cleared on each call, so no currencies from an earlier fill remain.
      this.VoucherInformation.Currencies = new List<CurrencyExchange>();
      // A null list throws, but an empty list is accepted and leaves Currencies empty.
      if(allowedCurrencies==null)
      {
        throw new ArgumentException("There are no allowed currencies");
      }
      foreach (var x in allowedCurrencies)
      {
        this.VoucherInformation.Currencies.Add(x);
      }

      // With floor dual currency enabled and a current ISO code set, the national currency becomes
      // the allowed currency with that code. For example, a code that is not in the list gives
      // null, because List.Find returns null when nothing matches.
      if(Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() && !String.IsNullOrEmpty(CommonCashierInformation.CurrentIsoCode))
      {
        national = allowedCurrencies.Find(x => x.CurrencyCode == CommonCashierInformation.CurrentIsoCode);
      }

      this.VoucherInformation.NationalCurrency = national;
    }

    private void CreateDelegates()
    {
      OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger());

      // Stores the method group so the voucher can fetch sequence values later without this
      // factory.
      this.VoucherInformation.GetSecuenceId = Sequences.GetValue;
    }

    #endregion
  }
}
