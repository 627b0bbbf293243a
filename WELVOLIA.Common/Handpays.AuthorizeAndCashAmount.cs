/*
 * Authorizes handpays, resets authorized ones back to pending, and works out the cashable amount
 * and taxes that a handpay pays out. ChangeToAuthorizedStatus builds one SQL batch on the caller's
 * transaction: an UPDATE of an existing HANDPAYS row, or an INSERT when a manual or validation
 * handpay has no id yet. The batch also queues an external notification for that handpay. After it
 * runs, the method checks the result, adds a cashier movement, and computes cashable amounts
 * through CalculateCashAmountHandpay before building and saving the voucher. ResetAuthorizedStatus
 * undoes an authorization and records the undo movement. CalculateCashAmountHandpay overloads all
 * funnel into the last one, opening their own DB_TRX when no transaction is given.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using WELVOLIA.Common.TITO;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Domain.BusinessLayer.Mappers.Dto.Payment;
using Bralavia.CommonExtended;
using Bralavia.Enums;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using Bralavia.Core.Crypto;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;

namespace WELVOLIA.Common
{
  public partial class Handpays
  {

    /// <summary>
    /// This function authorize a payment. Creates payment if it doesn't exists.
    /// </summary>
    /// <param name="InputParams"></param>
    /// <param name="CashierMovements"></param>
    /// <param name="HandPay"></param>
    /// <param name="IsApplyTaxes"></param>
    /// <param name="IsParamEnabled"></param>
    /// <param name="Voucher"></param>
    /// <param name="HpIdUpdated"></param>
    /// <param name="Ticket"></param>
    /// <param name="Trx"></param>
    /// <param name="voucherIdLps"></param>
    /// <returns></returns>
    public static Boolean ChangeToAuthorizedStatus(HandpayAuthorizedInputParams InputParams,
                                                   CashierMovementsTable CashierMovements,
                                                   HandPayCommon HandPay,
                                                   Boolean IsApplyTaxes,
                                                   Boolean IsParamEnabled,
                                                   out VoucherHandpayAuthorized Voucher,
                                                   out long HpIdUpdated,
                                                   out WELVOLIA.CommonA.Ticket Ticket,
                                                   SqlTransaction Trx,
                                                   long voucherIdLps = 0)
    {
      // The out parameters are set first so every early return leaves them defined; the caller
      // gets a null Voucher and Ticket and an HpIdUpdated of 0 unless the method gets further.
      Voucher = null;
      StringBuilder _sb;
      Int32 _status_old;
      Int32 _status_new;
      Int32 _status_added;
      // This variable is reused three times: first it receives the floor-currency converted
      // amount, then the raw input amount on the insert path or the amount read back on the update
      // path, and finally it feeds the cashier movement and cash calculation.
      Decimal _amount_old = 0;

      // Set only on the insert path (HpId 0), so the code later executes the batch with
      // ExecuteNonQuery and rebuilds the status locally instead of reading it back.
      Boolean _second_flag = false;
      // True only for MANUAL_CANCELLED_CREDITS with a Level above 0; the INSERT column list,
      // VALUES list and parameters all add the progressive and level entries under this same flag.
      Boolean _value_doss_present = false;

      HpIdUpdated = 0;
      string _sq_hp_field_name;

      string _currency;
      decimal _calculatedLanguageAmount;

      WELVOLIA.CommonA.Ticket myTicket;
      ITaxController _taxController;

      myTicket = null;
      Ticket = null;

      try
      {
        // Check tax mask
        if (InputParams.MaskTaxes != HANDPAY_STATUS.PENDING
            && InputParams.MaskTaxes != HANDPAY_STATUS.WAITING_FOR_TAX_WAIVER
            && InputParams.MaskTaxes != HANDPAY_STATUS.TAXES_NOT_APPLICATED)
        {
          // Any mask other than the three accepted states is logged with the handpay id and
          // rejected before any SQL is built or run.
          Log.Message("ChangeToAuthorizedStatus: MaskTaxes " + InputParams.MaskTaxes.ToString() + ", Hp Id " + InputParams.HpId.ToString());
          return false;
        }

        _sb = new StringBuilder();

        _sb.Length = 0;

        // The table variable collects the OUTPUT row so the trailing SELECT can return it. The
        // reader later reads the columns by position 0, 1 and 2, so their order here must match
        // those reads.
        _sb.AppendLine("DECLARE @result TABLE (i_status INT, d_status INT, i_amount MONEY);       ");

        _sb.AppendLine(" UPDATE   HANDPAYS                                                        ");
        // The status is raised by @pStatusAdded rather than replaced. For example, a stored status
        // of 0 with an increment of 17 becomes 17.
        _sb.AppendLine("    SET   HP_STATUS                     = HP_STATUS + @pStatusAdded       ");

        if (LocalPaymentSystem.Installed)
        {
          // SQL Server evaluates SET expressions against the row as it was before the update, so
          // this stores the pre-update status. The column is written only when the local payment
          // system is installed.
          _sb.AppendLine("      , HP_PREVIOUS_STATUS            = HP_STATUS                       ");
        }

        _sb.AppendLine("        , HP_STATUS_CHANGED             = GETDATE()                       ");

        _sb.AppendLine("        , HP_TAX_BASE_AMOUNT            = @pTaxBaseAmount                 ");
        // HP_AMOUNT and HP_AMT0 receive the same parameter. Its value depends on whether floor
        // dual currency is enabled.
        _sb.AppendLine("        , HP_AMOUNT                     = @pInsertHandpayAmount           ");
        _sb.AppendLine("        , HP_AMT0                       = @pInsertHandpayAmount           ");
        _sb.AppendLine("        , HP_TAX_AMOUNT                 = @pTaxAmount                     ");
        _sb.AppendLine("        , HP_TAX_PCT                    = @pTaxPct                        ");
        _sb.AppendLine("        , HP_ACCOUNT_ID                 = @pAccountId                     ");
        _sb.AppendLine("        , HP_OPERATION_ID               = @pOperationId                   ");
        _sb.AppendLine("        , HP_OPERATION_ID_AUTHORIZATION = @pOperationIdAuthorization      ");
        _sb.AppendLine("        , HP_TAX_APPLY_TYPE             = @pTaxType                       ");
        _sb.AppendLine("        , HP_ROUNDING_MODE              = @pRoundingMode                  ");
        _sb.AppendLine("        , HP_ROUNDING_TAX_APPLIED       = @pRoundingTaxApplied            ");
        _sb.AppendLine("        , HP_ROUNDING_TAX_AMOUNT        = @pRoundingTaxAmount             ");
        _sb.AppendLine("        , HP_ROUNDING_AMOUNT            = @pRoundingAmount                ");
        // INSERTED gives the status and amount after the update and DELETED gives the status
        // before it. Both statuses end up in @result for the reader.
        _sb.AppendLine(" OUTPUT   INSERTED.hp_status                                              ");
        _sb.AppendLine("        , DELETED.hp_status                                               ");
        _sb.AppendLine("        , INSERTED.hp_amount INTO @result                                 ");
        _sb.AppendLine(" WHERE    HP_ID = @pHpId;                                                 ");
        _sb.AppendLine(" SELECT i_status, d_status, i_amount FROM @result;                        ");
        // This is the default handpay id variable for the notification call. The insert branch
        // switches it to @pNewHPId.
        _sq_hp_field_name = "@pHpId";

        // JACKPOT, CANCELLED_CREDITS, SW_RESET_MAJOR and MANUAL always update by id. The second
        // group updates when HpId is set and inserts a new row when it is 0. Every other type
        // returns false without running SQL.
        switch (InputParams.HpType)
        {
          case HANDPAY_TYPE.JACKPOT:
          case HANDPAY_TYPE.CANCELLED_CREDITS:
          case HANDPAY_TYPE.SW_RESET_MAJOR:
          case HANDPAY_TYPE.MANUAL:
            {
              _sq_hp_field_name = "@pHpId";

              break;
            }
          case HANDPAY_TYPE.HANDPAY_VALIDATION:
          case HANDPAY_TYPE.HANDPAY_ERROR:
          case HANDPAY_TYPE.MANUAL_CANCELLED_CREDITS:
          case HANDPAY_TYPE.MANUAL_JACKPOT:
            {
              _sq_hp_field_name = "@pHpId";
              // An HpId of 0 means no HANDPAYS row exists yet, so the UPDATE text built above is
              // discarded and replaced by an INSERT.
              if (InputParams.HpId == 0)
              {
                _second_flag = true;
                _value_doss_present = InputParams.HpType == HANDPAY_TYPE.MANUAL_CANCELLED_CREDITS && InputParams.Level > 0;

                _sb.Length = 0;

                _sb.AppendLine(" INSERT INTO   HANDPAYS                                 ");
                _sb.AppendLine("             ( HP_TERMINAL_ID                           ");
                _sb.AppendLine("             , HP_GAME_BASE_NAME                        ");
                _sb.AppendLine("             , HP_DATETIME                              ");
                _sb.AppendLine("             , HP_PREVIOUS_METERS                       ");
                _sb.AppendLine("             , HP_AMOUNT                                ");
                _sb.AppendLine("             , HP_TE_NAME                               ");
                _sb.AppendLine("             , HP_TE_PROVIDER_ID                        ");
                _sb.AppendLine("             , HP_MOVEMENT_ID                           ");
                _sb.AppendLine("             , HP_TYPE                                  ");
                _sb.AppendLine("             , HP_STATUS                                ");

                // These two columns must be matched by the two values added under the same flag
                // further down, or the column and value counts would differ.
                if (_value_doss_present)
                {
                  _sb.AppendLine("             , HP_PROGRESSIVE_ID                      ");
                  _sb.AppendLine("             , HP_LEVEL                               ");
                }

                _sb.AppendLine("             , HP_PLAY_SESSION_ID                       ");
                _sb.AppendLine("             , HP_STATUS_CHANGED                        ");
                _sb.AppendLine("             , HP_TAX_BASE_AMOUNT                       ");
                // Manual Handpays Taxes
                _sb.AppendLine("             , HP_TAX_AMOUNT                            ");
                _sb.AppendLine("             , HP_OPERATION_ID                          ");
                _sb.AppendLine("             , HP_OPERATION_ID_AUTHORIZATION            ");
                _sb.AppendLine("             , HP_TAX_PCT                               ");
                _sb.AppendLine("             , HP_AMT0                                  "); // Amount in National Currency
                _sb.AppendLine("             , HP_CUR0                                  "); // ISO Code National Currency

                _sb.AppendLine("             , HP_ACCOUNT_ID                            ");

                // New fields
                _sb.AppendLine("             , HP_TAX_APPLY_TYPE                        ");
                _sb.AppendLine("             , HP_ROUNDING_MODE                         ");
                _sb.AppendLine("             , HP_ROUNDING_TAX_APPLIED                  ");
                _sb.AppendLine("             , HP_ROUNDING_TAX_AMOUNT                   ");
                _sb.AppendLine("             , HP_ROUNDING_AMOUNT)                      ");

                _sb.AppendLine("      VALUES                                            ");
                _sb.AppendLine("             ( @pTerminalId                             ");
                // Game base name and previous meters are inserted as NULL for handpays created
                // here.
                _sb.AppendLine("             , NULL                                     ");
                _sb.AppendLine("             , @pDateTime                               ");
                _sb.AppendLine("             , NULL                                     ");
                _sb.AppendLine("             , @pInsertHandpayAmount                    ");
                _sb.AppendLine("             , @pTerminalName                           ");
                _sb.AppendLine("             , @pTerminalProvider                       ");
                _sb.AppendLine("             , @pMovementId                             ");
                _sb.AppendLine("             , @pType                                   ");
                // A new row has no prior status to add to, so it stores the full status value
                // computed by the same rule as @pStatusAdded.
                _sb.AppendLine("             , @pStatusPendingAuthorized                ");

                if (_value_doss_present)
                {
                  _sb.AppendLine("             , @pProgressiveId                        ");
                  _sb.AppendLine("             , @pLevel                                ");
                }

                _sb.AppendLine("             , @pPlaySessionId                          ");
                _sb.AppendLine("             , GETDATE()                                ");
                _sb.AppendLine("             , @pTaxBaseAmount                          ");
                // Manual Handpays Taxes
                _sb.AppendLine("             , @pTaxAmount                              ");
                _sb.AppendLine("             , @pOperationId                            ");
                _sb.AppendLine("             , @pOperationIdAuthorization               ");
                _sb.AppendLine("             , @pTaxPct                                 ");
                _sb.AppendLine("             , @pAmount0                                ");
                _sb.AppendLine("             , @pCurren0                                ");

                _sb.AppendLine("             , @pAccountId                              ");

                // New fields
                _sb.AppendLine("             , @pTaxType                                ");
                _sb.AppendLine("             , @pRoundingMode                           ");
                _sb.AppendLine("             , @pRoundingTaxApplied                     ");
                _sb.AppendLine("             , @pRoundingTaxAmount                      ");
                _sb.AppendLine("             , @pRoundingAmount)                        ");

                // SCOPE_IDENTITY puts the new HP_ID into the output parameter declared below. That
                // value is what HpIdUpdated is set to on this path.
                _sb.AppendLine(" SET @pNewHPId = SCOPE_IDENTITY()                       ");

                // The notification call appended next then refers to the new row's id instead of
                // @pHpId, which is 0 here.
                _sq_hp_field_name = "@pNewHPId";
              }
              break;
            }
          // NOT_OK. They must be managed in ValidateHandpays()
          default:
            {
              // Types outside both groups are not processed by this method.
              return false;
            }
        }

        // EnableTitoTaxWaiver(true) is asked again before each status parameter below. The
        // notification status, the increment and the inserted status are all chosen from it.
        _taxController = new TaxController(Log.GetLogger());

        if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true))
        {
          // With the waiver enabled, a TaxAmount of 5 gives 18 and a TaxAmount of 0 gives 17. This
          // value is only passed as the notification's origin status detail.
          _status_added = (InputParams.TaxAmount > 0) ? 18 : 17;
        }
        else
        {
          // If MaskTaxes converts to 1, the value is 16 + 1 = 17.
          _status_added = 16 + (int)InputParams.MaskTaxes;   // 16 = 10 hex ; Mask Tax Payment {00, 01, 11} is a hex from Hp Status mask {0x00, 0x10, 0x11}
        }


        // The notification procedure call is appended to the same batch, so it runs in the same
        // command and transaction as the UPDATE or INSERT. It refers to the handpay through the
        // variable named in _sq_hp_field_name.
        _sb.AppendLine(SharedExternalRequests.GetSqlInsertNotificationAsPendingStoredProcedureCall(ExternalRequestServices.HANDPAY,
                                                                                                    _sq_hp_field_name,
                                                                                                    return_notification_id: true,
                                                                                                    origin_external_request_status_detail_id: _status_added,
                                                                                                    create_notification_result: false,
                                                                                                    as_cancelled: false));

        // The command uses the caller's connection and transaction. Nothing is committed here, so
        // every write in this method stands or falls with Trx.
        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // Converts InputParams.Amount for the terminal. It outputs a converted amount into
          // _amount_old, plus a national-currency amount and ISO code that fill @pAmount0 and
          // @pCurren0.
          Common.TITO.HandPay.GetFloorDualCurrency(InputParams.Amount, InputParams.TerminalId,
                                                                out _amount_old, out _calculatedLanguageAmount,
                                                                out _currency, Trx);

          // @pHpId is always added. On the insert path the batch refers to @pNewHPId instead.
          _sql_command.Parameters.Add("@pHpId", SqlDbType.BigInt).Value = InputParams.HpId;

          // With the waiver enabled, a positive TaxAmount adds 18. Otherwise it adds 16, raised to
          // 17 when IsApplyTaxes is true. With the waiver disabled, it adds 16 plus the mask.
          if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true))
          {
            if (InputParams.TaxAmount > 0)
            {
              _sql_command.Parameters.Add("@pStatusAdded", SqlDbType.Int).Value = 18;
            }
            else
            {
              // The status value starts at 16 and is raised to 17 when taxes are applied.
              _sql_command.Parameters.Add("@pStatusAdded", SqlDbType.Int).Value = 16;

              if (IsApplyTaxes)
              {
                _sql_command.Parameters["@pStatusAdded"].Value = 17;
              }
            }
          }
          else
          {
            _sql_command.Parameters.Add("@pStatusAdded", SqlDbType.Int).Value = 16 + (int)InputParams.MaskTaxes;   // 16 = 10 hex ; Mask Tax Payment {00, 01, 11} is a hex from Hp Status mask {0x00, 0x10, 0x11}
          }
          _sql_command.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = InputParams.TerminalId;

          // With floor dual currency enabled, the raw input amount is stored. Otherwise the
          // converted amount from GetFloorDualCurrency is stored.
          if (CashierInfo.IsFloorDualCurrencyEnabled())
          {
            _sql_command.Parameters.Add("@pInsertHandpayAmount", SqlDbType.Decimal).Value = InputParams.Amount;
          }
          else
          {
            _sql_command.Parameters.Add("@pInsertHandpayAmount", SqlDbType.Decimal).Value = _amount_old;
          }
          _sql_command.Parameters.Add("@pTerminalName", SqlDbType.NVarChar, 50).Value = InputParams.TerminalName;
          _sql_command.Parameters.Add("@pTerminalProvider", SqlDbType.NVarChar, 50).Value = InputParams.TerminalProvider;
          // Movement id and play session are always NULL for rows written here.
          _sql_command.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = DBNull.Value;
          _sql_command.Parameters.Add("@pType", SqlDbType.Int).Value = InputParams.HpType;
          // HandPay.DateTime is used only when it is later than WGDB.MinDate; otherwise the
          // current database time is stored.
          _sql_command.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = HandPay.DateTime > WGDB.MinDate ? HandPay.DateTime : WGDB.Now;

          // @pStatusPendingAuthorized is read only by the INSERT's VALUES. It uses the same rule
          // as @pStatusAdded, so an inserted row gets the same status an update would add.
          if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true))
          {
            if (InputParams.TaxAmount > 0)
            {
              _sql_command.Parameters.Add("@pStatusPendingAuthorized", SqlDbType.Int).Value = 18;
            }
            else
            {
              _sql_command.Parameters.Add("@pStatusPendingAuthorized", SqlDbType.Int).Value = 16;

              if (IsApplyTaxes)
              {
                _sql_command.Parameters["@pStatusPendingAuthorized"].Value = 17;
              }
            }
          }
          else
          {
            _sql_command.Parameters.Add("@pStatusPendingAuthorized", SqlDbType.Int).Value = 16 + (int)InputParams.MaskTaxes;   // 16 = 10 hex ; Mask Tax Payment {00, 01, 11} is a hex from Hp Status mask {0x00, 0x10, 0x11}
          }

          if (_value_doss_present)
          {
            // A ProgressiveId of 0 is stored as NULL. The cast to Object lets both branches of the
            // conditional share a type.
            _sql_command.Parameters.Add("@pProgressiveId", SqlDbType.BigInt).Value = InputParams.ProgressiveId == 0 ? DBNull.Value : (Object)InputParams.ProgressiveId;
            _sql_command.Parameters.Add("@pLevel", SqlDbType.Int).Value = InputParams.Level;
          }

          _sql_command.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = DBNull.Value;
          _sql_command.Parameters.Add("@pTaxBaseAmount", SqlDbType.Money).Value = InputParams.TaxBaseAmount;
          // Manual Handpays Taxes
          _sql_command.Parameters.Add("@pTaxAmount", SqlDbType.Money).Value = InputParams.TaxAmount;
          _sql_command.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = InputParams.OperationId;
          _sql_command.Parameters.Add("@pOperationIdAuthorization", SqlDbType.BigInt).Value = InputParams.OperationId;
          _sql_command.Parameters.Add("@pTaxPct", SqlDbType.Decimal).Value = InputParams.TaxPct;

          // Amount in National Currency
          _sql_command.Parameters.Add("@pAmount0", SqlDbType.Money).Value = _calculatedLanguageAmount;
          // ISO Code National Currency
          _sql_command.Parameters.Add("@pCurren0", SqlDbType.NVarChar, 3).Value = _currency;

          // An AccountId of 0 or below is stored as NULL rather than as a number.
          if (InputParams.AccountId > 0)
          {
            _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = InputParams.AccountId;
          }
          else
          {
            _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = DBNull.Value;
          }

          _sql_command.Parameters.Add("@pTaxType", SqlDbType.Int).Value = (int)InputParams.TaxType;
          _sql_command.Parameters.Add("@pRoundingMode", SqlDbType.Int).Value = (int)InputParams.RoundingMode;
          _sql_command.Parameters.Add("@pRoundingTaxApplied", SqlDbType.Decimal).Value = InputParams.TaxPct;
          _sql_command.Parameters.Add("@pRoundingTaxAmount", SqlDbType.Int).Value = InputParams.RoundedTax;
          _sql_command.Parameters.Add("@pRoundingAmount", SqlDbType.Int).Value = InputParams.RoundedBase;

          SqlParameter _param_out_notification_id;

          // The output parameter is added on both paths, but only the INSERT batch assigns it.
          _param_out_notification_id = new SqlParameter("@pNewHPId", SqlDbType.BigInt);
          _param_out_notification_id.Direction = ParameterDirection.Output;
          _sql_command.Parameters.Add(_param_out_notification_id);

          HPAmountsCalculated _calculatedCashable;
          VoucherHandpayAuthorizedDto _input;
          // The insert path only checks the affected-row count. The update path reads back the row
          // captured by OUTPUT.
          if (_second_flag)
          {
            // Insert handpay
            if (_sql_command.ExecuteNonQuery() != 1)
            {
              // The batch must report exactly one affected row; any other count returns false, and
              // the work already done stays inside Trx.
              return false;
            }

            // No row was read back, so the status is rebuilt locally with the same rule used for
            // @pStatusPendingAuthorized.
            if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true))
            {
              if (InputParams.TaxAmount > 0)
              {
                _status_old = 18;
              }
              else
              {
                _status_old = 16;

                if (IsApplyTaxes)
                {
                  _status_old++;
                }
              }
            }
            else
            {
              _status_old = 16 + (int)InputParams.MaskTaxes; // 16 = 10 hex from HANDPAY_STATUS
            }

            // On the insert path IsAuthorizable receives 0 as the prior status, together with the
            // raw input amount.
            _status_new = 0;

            // The converted amount from GetFloorDualCurrency is replaced by the raw input amount
            // for the movement and the cash calculation.
            _amount_old = InputParams.Amount;

            // The cast succeeds only when SCOPE_IDENTITY set the parameter; a DBNull here throws
            // and is caught below, making the method return false.
            HpIdUpdated = (long)_param_out_notification_id.Value;
          }
          else
          {
            using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
            {
              // No row means no HANDPAYS record has that id, so nothing was updated.
              if (!_sql_reader.Read())
              {
                Log.Message("Error on ChangeToAuthorizedStatus: HpId " + InputParams.HpId.ToString());

                return false;
              }

              // By column order, _status_old receives the status after the update (INSERTED) and
              // _status_new the status before it (DELETED). _amount_old receives the updated
              // HP_AMOUNT.
              _status_old = _sql_reader.GetInt32(0);
              _status_new = _sql_reader.GetInt32(1);
              _amount_old = _sql_reader.GetDecimal(2);
              HpIdUpdated = InputParams.HpId;
            }
          }

          // The check gets the pre-update status and the amount. A failure returns false, but the
          // UPDATE or INSERT already ran inside Trx, so the caller decides whether it persists.
          if (!IsAuthorizable(_status_new, _amount_old))
          {
            Log.Message("ChangeToAuthorizedStatus: Inccorect old status " + _status_new.ToString() + " Hp Id " + InputParams.HpId.ToString());

            return false;
          }

          // Cashier Movements ( Authorized Handpay 510)
          if (!CashierMovements.Add(InputParams.OperationId, CASHIER_MOVEMENT.AUTHORIZED_HANDPAY, _amount_old, HandPay.Card.AccountId, HandPay.Card.TrackData))
          {
            // The authorized-handpay movement carries the amount and the card's account and track
            // data; failing to add it stops the authorization.
            return false;
          }
          // Both calls act on the last added movement, so they must stay directly after the Add
          // above. They attach the handpay id and the tax amount.
          CashierMovements.AddRelatedIdInLastMov(HpIdUpdated); // HandPayId
          CashierMovements.AddSubAmountInLastMov(InputParams.TaxAmount);

          // The post-change status is passed, so its tax bits decide how
          // CalculateCashAmountHandpay limits the redeemable balance. The result feeds the
          // voucher.
          if (!CalculateCashAmountHandpay(_status_old, _amount_old, InputParams.TaxBaseAmount, InputParams.HpType, HandPay.Card, IsApplyTaxes, IsParamEnabled, InputParams.TaxType, InputParams.TaxAmount, out _calculatedCashable))
          {
            return false;
          }

          // Creates a handpay barcode from the handpay id; its return value is not kept.
          Barcode.Create(BarcodeType.Handpay, HpIdUpdated);

          // The factory assembles the voucher input from the operation, the input parameters, the
          // calculated amounts and the handpay id, with print mode and the authorized-handpay
          // operation code.
          _input = new VoucherHandpayAuthorizedFactory().Create(InputParams.OperationId,
                                                                               PrintMode.Print,
                                                                               OperationCode.HANDPAY_AUTHORIZED,
                                                                               InputParams,
                                                                               _calculatedCashable,
                                                                               HandPay,
                                                                               HpIdUpdated,
                                                                               myTicket,
                                                                               Trx);
          // With the local payment system installed, movements are saved at once when its thread
          // is connected. The voucher is then created in the thread, or printed in the data thread
          // reusing voucherIdLps.
          if (LocalPaymentSystem.Installed)
          {
            // Save Cashier Movement in Thread
            if (LocalPaymentSystem.LpsThreadConnected)
            {
              CashierMovements.Save(Trx);
            }
            // Set execution mode to Voucher in thread mode
            if (!LocalPaymentSystem.IsExploitDataThread)
            {
              _input.WorkMode = VoucherWorkmode.CreateInThread;
            }
            else
            {
              _input.WorkMode = VoucherWorkmode.PrintInDataThread;
              _input.VoucherId = voucherIdLps;
            }
          }

          // The voucher is built and saved under the same operation id and transaction as the
          // handpay change.
          Voucher = new VoucherHandpayAuthorized(_input, Trx);
          Voucher.Save(InputParams.OperationId, Trx);
        }

        Ticket = myTicket;

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception is logged and the method returns false. Voucher and HpIdUpdated keep
        // whatever they were set to before the exception.
        Log.Exception(_ex);
      }

      return false;
    }// ChangeToAuthorizedStatus

    /// <summary>
    /// Returns an authorized handpay to PENDING and clears its tax fields. It then records an
    /// undo-authorization cashier movement tied to the handpay id, using the caller's transaction
    /// throughout.
    /// </summary>
    public static bool ResetAuthorizedStatus(Int64 HandPayId, CardData Card, CashierMovementsTable CashierMovements, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;
        Int32 _status;

        _sb = new StringBuilder();

        _sb.AppendLine(" DECLARE @result TABLE(i_status INT); ");
        _sb.AppendLine(" UPDATE   HANDPAYS ");
        // The status is replaced outright here, unlike the additive update in
        // ChangeToAuthorizedStatus.
        _sb.AppendLine("    SET   HP_STATUS = @pStatusPending ");

        if(LocalPaymentSystem.Installed)
        {
          // Stores the pre-update status, as SET expressions read the row before the update; this
          // is done only with the local payment system installed.
          _sb.AppendLine("        , HP_PREVIOUS_STATUS = HP_STATUS ");
        }

        _sb.AppendLine("        , HP_STATUS_CHANGED = GETDATE() ");
        _sb.AppendLine("        , HP_TAX_BASE_AMOUNT = @pTaxBaseAmount ");
        _sb.AppendLine("        , HP_TAX_AMOUNT = @pTaxAmount ");
        _sb.AppendLine("        , HP_TAX_PCT = @pTaxPct ");
        _sb.AppendLine("        , HP_TAX_APPLY_TYPE = @pTaxType ");
        _sb.AppendLine(" OUTPUT   INSERTED.HP_STATUS INTO @result ");
        _sb.AppendLine(" WHERE    HP_ID = @pHandPayId ");
        // Only rows whose tax-mask bits equal PAID_NO_TAX_APPLIED are changed. Any other row is
        // left alone, so the reader finds nothing and the method returns false.
        _sb.AppendLine("   AND    HP_STATUS & cast(@pMaskAutho as INT) = @pStatusAuthorized; ");
        _sb.AppendLine(" SELECT i_status FROM @result;");
        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pHandPayId", SqlDbType.BigInt).Value = HandPayId;
          _sql_command.Parameters.Add("@pStatusPending", SqlDbType.Int).Value = HANDPAY_STATUS.PENDING;
          _sql_command.Parameters.Add("@pStatusAuthorized", SqlDbType.Int).Value = (Int32)HANDPAY_STATUS.PAID_NO_TAX_APPLIED;
          _sql_command.Parameters.Add("@pMaskAutho", SqlDbType.Int).Value = (Int32)HANDPAY_STATUS.MASK_TAXES;
          _sql_command.Parameters.Add("@pMaskStatus", SqlDbType.Int).Value = (Int32)HANDPAY_STATUS.MASK;

          // Tax base, amount, percentage and apply type are all cleared to NULL when the handpay
          // goes back to pending.
          _sql_command.Parameters.Add("@pTaxBaseAmount", SqlDbType.Money).Value = DBNull.Value;
          _sql_command.Parameters.Add("@pTaxAmount", SqlDbType.Money).Value = DBNull.Value;
          _sql_command.Parameters.Add("@pTaxPct", SqlDbType.Decimal).Value = DBNull.Value;
          _sql_command.Parameters.Add("@pTaxType", SqlDbType.Int).Value = DBNull.Value;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              // Reached when the id does not exist or its status did not match the mask condition.
              Log.Message("Error on ResetAuthorizedStatus: HandPayId = " + HandPayId);
              return false;
            }

            _status = _sql_reader.GetInt32(0);
          }
        }

        // The value read back is the new status, so this confirms the PENDING state is active
        // before a movement is recorded.
        if (!StatusActivated(_status, HANDPAY_STATUS.PENDING))
        {
          return false;
        }

        // The undo movement has operation id 0 and amount 0. The handpay id is attached right
        // after through the last-movement call.
        if (!CashierMovements.Add(0, CASHIER_MOVEMENT.UNDO_AUTHORIZED_HANDPAY, 0, Card.AccountId, Card.TrackData))
        {
          Log.Error("CreateUndoAuthorizedHandpayCashierMovement: Error adding cashier movement. HandPayId: " + HandPayId);
          return false;
        }
        CashierMovements.AddRelatedIdInLastMov(HandPayId);

        return true;
      } // Try
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Returns true only when the LimitToApplyNoTax parameter is non-zero, MaxDevolutionAmount does
    /// not return the amount unchanged, and the amount does not exceed the limit. With a limit of
    /// 1000, an amount of 500 passes that last check and 1500 fails it.
    /// </summary>
    public static bool CanApplyNoTax(decimal HpAmount, HANDPAY_TYPE HpType)
    {
      Boolean _is_hpt_no_credit;

      _is_hpt_no_credit = false;

      // Check taxes limit at general param to apply taxes.
      if (GeneralParam.GetDecimal("Cashier.HandPays", "LimitToApplyNoTax", 0) == 0)
      {
        return false;
      }

      // Only these three types are flagged as no-credit when asking MaxDevolutionAmount.
      switch (HpType)
      {
        case HANDPAY_TYPE.CANCELLED_CREDITS:
        case HANDPAY_TYPE.MANUAL:
        case HANDPAY_TYPE.MANUAL_CANCELLED_CREDITS:
          _is_hpt_no_credit = true;
          break;

        default:
          break;
      } // switch (HpType)

      // When MaxDevolutionAmount gives back the amount itself, no-tax is not allowed.
      if (WELVOLIA.CommonA.TITO.Utils.MaxDevolutionAmount((Currency)HpAmount, _is_hpt_no_credit) == HpAmount)
      {
        return false;
      }

      // The limit is read again here, without the default used above.
      if (HpAmount > GeneralParam.GetDecimal("Cashier.HandPays", "LimitToApplyNoTax"))
      {

        return false;
      }

      return true;
    }

    /// <summary>
    /// Same calculation with the tax type fixed to BUILT_IN; it reaches the variant that opens its
    /// own transaction.
    /// </summary>
    public static Boolean CalculateCashAmountHandpay(Int32 HpStatus, Decimal HpAmount, Decimal HpBaseAmount, HANDPAY_TYPE HpType,
                                                     CardData CardData, Boolean IsApplyTaxes, Boolean IsEnabledParam, decimal HpTaxAmount, out HPAmountsCalculated HpAmountsCalculated)
    {
      return CalculateCashAmountHandpay(HpStatus, HpAmount, HpBaseAmount, HpType, CardData, IsApplyTaxes, IsEnabledParam, ENUM_TAX_TYPE.BUILT_IN, HpTaxAmount, out HpAmountsCalculated);
    }

    /// <summary>
    /// Forwards to the variant without an account id, which opens its own transaction.
    /// </summary>
    public static Boolean CalculateCashAmountHandpay(Int32 HpStatus, Decimal HpAmount, Decimal HpBaseAmount, HANDPAY_TYPE HpType,
                                                     Int32 AccountId, CardData CardData, Boolean IsApplyTaxes, Boolean IsEnabledParam, ENUM_TAX_TYPE TaxType, decimal HpTaxAmount, out HPAmountsCalculated HpAmountsCalculated)
    {
      return CalculateCashAmountHandpay(HpStatus, HpAmount, HpBaseAmount, HpType, CardData, IsApplyTaxes, IsEnabledParam, TaxType, HpTaxAmount, out HpAmountsCalculated);
    }

    public static Boolean CalculateCashAmountHandpay(Int32 HpStatus, Decimal HpAmount, Decimal HpBaseAmount, HANDPAY_TYPE HpType,
                                                     CardData CardData, Boolean IsApplyTaxes, Boolean IsEnabledParam, ENUM_TAX_TYPE TaxType, decimal HpTaxAmount, out HPAmountsCalculated HpAmountsCalculated)
    {
      // The calculation runs in a DB_TRX created for this call and disposed when it returns.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return CalculateCashAmountHandpay(HpStatus, HpAmount, HpBaseAmount, HpType, CardData, IsApplyTaxes, IsEnabledParam, TaxType, HpTaxAmount, out HpAmountsCalculated, _db_trx.SqlTransaction);
      }
    }

    public static Boolean CalculateCashAmountHandpay(Int32 HpStatus, Decimal HpAmount, Decimal HpBaseAmount, HANDPAY_TYPE HpType,
                                                 CardData CardData, Boolean IsApplyTaxes, Boolean IsEnabledParam, ENUM_TAX_TYPE TaxType, decimal HpTaxAmount, out HPAmountsCalculated HpAmountsCalculated, SqlTransaction Trx)
    {
      // Uses country 0 on the caller's transaction.
      return CalculateCashAmountHandpay(HpStatus, HpAmount, HpBaseAmount, HpType, CardData, IsApplyTaxes, IsEnabledParam, TaxType, HpTaxAmount, out HpAmountsCalculated, 0, Trx);
    }

    public static Boolean CalculateCashAmountHandpay(Int32 HpStatus, Decimal HpAmount, Decimal HpBaseAmount, HANDPAY_TYPE HpType,
                                                     CardData CardData, Boolean IsApplyTaxes, Boolean IsEnabledParam, ENUM_TAX_TYPE TaxType, decimal HpTaxAmount, out HPAmountsCalculated HpAmountsCalculated, int Country)
    {
      // Same as the overload above but with an explicit country, in a DB_TRX created for this
      // call.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return CalculateCashAmountHandpay(HpStatus, HpAmount, HpBaseAmount, HpType, CardData, IsApplyTaxes, IsEnabledParam, TaxType, HpTaxAmount, out HpAmountsCalculated, Country, _db_trx.SqlTransaction);
      }
    }

    //This function is used to obtain the tax data of a handpay.
    public static Boolean CalculateCashAmountHandpay(HandpayPaymentDto handpayPaymentDto, out HPAmountsCalculated HpAmountsCalculated, SqlTransaction Trx)
    {
      // IsEnabledParam is passed as false; the full calculation turns it back to true when
      // isApplyTax is false.
      return CalculateCashAmountHandpay(handpayPaymentDto.handpay.Status,
                                        handpayPaymentDto.handpay.Amount,
                                        handpayPaymentDto.handpay.TaxBaseAmount,
                                        handpayPaymentDto.handpay.Type,
                                        handpayPaymentDto.relatedCardData,
                                        handpayPaymentDto.isApplyTax,
                                        false,
                                        handpayPaymentDto.handpay.TaxType,
                                        handpayPaymentDto.handpay.TaxAmount,
                                        out HpAmountsCalculated,
                                        Trx);
    }

    /// <summary>
    /// Calculate Cashable result of a Handpay
    /// </summary>
    /// <param name="HpStatus"></param>
    /// <param name="HpAmount"></param>
    /// <param name="HpBaseAmount">Amount base for calculate taxes (usually HpAmount - HpBaseAmount)</param>
    /// <param name="HpType"></param>
    /// <param name="CardData"></param>
    /// <param name="IsApplyTaxes"></param>
    /// <param name="IsEnabledParam"></param>
    /// <param name="TaxType"></param>
    /// <param name="HpTaxAmount"></param>
    /// <param name="HpAmountsCalculated"></param>
    /// <param name="Country"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean CalculateCashAmountHandpay(Int32 HpStatus, Decimal HpAmount, Decimal HpBaseAmount, HANDPAY_TYPE HpType,
                                                     CardData CardData, Boolean IsApplyTaxes, Boolean IsEnabledParam, ENUM_TAX_TYPE TaxType, decimal HpTaxAmount, out HPAmountsCalculated HpAmountsCalculated, int Country, SqlTransaction Trx)
    {
      Boolean _promo_restricted_to_redeem;
      CashAmount _cashier;
      MultiPromos.PromoBalance _initial_balance;
      MultiPromos.PromoBalance _calculated_cashable;
      ISplitController _split_controller;
      TypeSplitsDto   _splitParameters;

      _cashier = new CashAmount();
      HpAmountsCalculated = new HPAmountsCalculated();
      // The redeemable balance starts out restricted; the status checks below may lift the
      // restriction.
      _promo_restricted_to_redeem = true;

      decimal taxBaseAmount;
      // Without taxes the tax base is 0, so the Min below subtracts nothing and MaxDevolution
      // equals the full balance.
      if (IsApplyTaxes)
      {
        taxBaseAmount = HpBaseAmount;
      }
      else
      {
        taxBaseAmount = 0;
      }
      //If handpay was apllied, only max allowed cancelable amount should be included in this balance
      if (StatusActivated(HpStatus, HANDPAY_STATUS.TAXES_NOT_APPLICATED) || StatusActivated(HpStatus, HANDPAY_STATUS.WAITING_FOR_TAX_WAIVER))
      { // Taken from stored procedure SP_UndoHandpayPayment
        // (the ContinueOperationWithTaxes function will add the handpay amount to promo.Redeemable, if user decides not to pay them anyway)
        _promo_restricted_to_redeem = StatusActivated(HpStatus, HANDPAY_STATUS.WAITING_FOR_TAX_WAIVER);
      }
      else
      {
        // For statuses without the tax-not-applied or waiver bits, the restriction is lifted only
        // when MaxDevolutionAmount returns the base amount unchanged. The no-credit flag follows
        // the same three types as CanApplyNoTax.
        Boolean _is_hpt_no_credit;

        _is_hpt_no_credit = false;

        switch (HpType)
        {
          case HANDPAY_TYPE.CANCELLED_CREDITS:
          case HANDPAY_TYPE.MANUAL:
          case HANDPAY_TYPE.MANUAL_CANCELLED_CREDITS:
            _is_hpt_no_credit = true;
            break;

          default:
            break;
        } // switch (HpType)

        // This compares the tax base amount, whereas CanApplyNoTax compares the full handpay
        // amount.
        if (WELVOLIA.CommonA.TITO.Utils.MaxDevolutionAmount((Currency)HpBaseAmount, _is_hpt_no_credit) == HpBaseAmount)
        {
          _promo_restricted_to_redeem = false; 
        }
      }

      _split_controller = new SplitController(Log.GetLogger());
      // Failing to read the split parameters returns false, leaving HpAmountsCalculated as the
      // empty object created above.
      ResponseDto<TypeSplitsDto> _result = _split_controller.SplitBusinessLogic.ReadSplitParameters();
      // Manage response
      if (!_result.Success)
        return false;
      _splitParameters = _result.DataOut;

      // NOTE: (From DLL) HP_AMOUNT already includes the handpay, but other fields already on CardData.MaxDevolution, have not included it.
      //       Therefore I need to manually fill the fields (MaxDevolution is used in promo class)
      MultiPromos.AccountBalance _account_balance;

      // Works on a copy of the card's balance with the handpay amount added to Redeemable, so the
      // calculation sees the balance as if the handpay were already credited.
      _account_balance = new MultiPromos.AccountBalance(CardData.AccountBalance);
      _account_balance.Redeemable += HpAmount;

      if (_promo_restricted_to_redeem)
      {
        // This writes into the caller's CardData. Example: a total balance of 1000 with a tax base
        // of 300 gives 700. A tax base of 1500 is capped by Min at 1000, giving 0.
        CardData.MaxDevolution = _account_balance.TotalBalance - Math.Min(taxBaseAmount, _account_balance.TotalBalance); // INPUT: Allowed cancel
      }
      else
      {
        CardData.MaxDevolution = _account_balance.TotalBalance; // INPUT: Allowed cancel
      }          

      // The promo balance is built from the adjusted copy and the player's truncated points.
      _initial_balance = new MultiPromos.PromoBalance(_account_balance, CardData.PlayerTracking.TruncatedPoints);

      if (!IsApplyTaxes)
      {
        // When taxes are not applied, the parameter flag is forced on for the cash calculation.
        IsEnabledParam = true;
      }

      // Uses no cash mode and an empty voucher list. It fills CashRedeem, CashRedeemA and
      // CashRedeemB directly in HpAmountsCalculated; a false result returns false with those
      // fields as the call left them.
      if (!_cashier.CalculateCashAmount(CASH_MODE.NOT_SET,
                                        _splitParameters,                                                                                    //<<-- Work with Split definitions. 
                                        _initial_balance,
                                        0,
                                        false,
                                        IsApplyTaxes,
                                        IsEnabledParam,
                                        CardData,
                                        TaxType,
                                        out _calculated_cashable,
                                        out HpAmountsCalculated.CashRedeem,
                                        out HpAmountsCalculated.CashRedeemA,
                                        out HpAmountsCalculated.CashRedeemB,
                                        new System.Collections.Generic.List<VoucherValidationNumber>(),
                                        Country,
                                        Trx))
      {
        return false;
      }

      // Tax percentage and tax amount come from the total redeem. TaxBaseAmount keeps the raw base
      // amount even when taxes were not applied.
      HpAmountsCalculated.TaxPct = HpAmountsCalculated.CashRedeem.TotalTaxesPct;
      HpAmountsCalculated.TaxBaseAmount = HpBaseAmount;
      HpAmountsCalculated.TaxAmount = HpAmountsCalculated.CashRedeem.TotalTaxes;

      return true;
    } // CalculateCashAmountHandpay
  }
}
