/*
 * Supports cashier-side card replacement. One method looks up the card printer name for the
 * cashier's terminal through the card setting service. The other records a replacement charge as
 * an account movement and a cashier movement. That recording method either reuses a given
 * operation ID or first inserts a CARD_REPLACEMENT operation, then picks movement types from the
 * payment method and a player-to-company-B flag. Every write shown goes through the caller's
 * SqlTransaction and nothing here commits it, so the caller decides whether the rows persist.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.CommonA;
using WELVOLIA.Common.OperationsBusiness;

namespace WELVOLIA.Common.CardEncode.Classes
{
  public class CardEncodeBusinessLogic
  {
    /// <summary>
    /// Passes the session's TerminalId as the cashier ID for the lookup. Returns true whenever no
    /// exception escapes, without checking response.Success, so a lookup that fails through its
    /// flag still yields true with whatever name the response holds. An exception is logged and
    /// gives false with an empty name.
    /// </summary>
    public bool getPrinterSetInCahier(CashierSessionInfo CashierSession, out string PrinterName)
    {
			PrinterName = string.Empty;

      try
      {
				BaseReponse<CashierPrinterDTO> response = CardSettingServiceFactory.Create().GetCardPrinterName(CashierSession.TerminalId);
				PrinterName = response.Result.CardPrinterName;
                return true;

            }
      catch (Exception ex)
      { 
                Log.Exception(ex);
            }
			return false;
		}

    /// <summary>
    /// Returns false on a failed operation insert, on a failed Save, or on an exception, which is
    /// also logged. The IsCardPlayerToCompanyB flag is read before the try block, so an exception
    /// there reaches the caller instead of returning false.
    /// </summary>
    public Boolean DB_CardEncodeUpdateInfo(CashierSessionInfo CashierSession,
                                           Int64 AccountId,
                                           Decimal ReplacementPrice,
                                           CardData CardData,
                                           PAY_MODE_CARD_REPLACEMENT PaymentMethod,
                                           String OldTrackData,
                                           CurrencyExchangeResult ExchangeResult,
                                           Int64 OperationId,
                                           SqlTransaction Trx)
    {
      Int64 _operation_id;
      CashierMovementsTable _cashier_movements;
      AccountMovementsTable _account_movements;
      CASHIER_MOVEMENT _cm_type;
      MovementType _mov_type;
      Boolean _is_player_to_company_b;

      _is_player_to_company_b = WELVOLIA.CommonA.Misc.IsCardPlayerToCompanyB();

      try
      {
        _operation_id = OperationId;

        // An OperationId of -1 requests a new CARD_REPLACEMENT operation for the account and
        // session, passing ReplacementPrice, inserted on Trx. Any other value is used as given.
        if (_operation_id == -1)
        {
          Bralavia.Operations.Application.BusinessLayer.Operations.Dtos.InsertOperationRequestDto request = CommonOperationsFactory.Create(CashierSession.CashierSessionId).Create(OperationCode.CARD_REPLACEMENT,
                                                                                                       AccountId,
                                                                                                       CashierSession.CashierSessionId,
                                                                                                       0,
                                                                                                       0,
                                                                                                       ReplacementPrice,
                                                                                                       0,
                                                                                                       0,
                                                                                                       0,
                                                                                                       String.Empty);
          var response = InsertOperationFactory.GetOperationsController(Log.GetLogger()).OperationsBusinessLogic.InsertOperation(request, Trx);
          // _operation_id takes DataOut before Success is checked, but a failed insert returns
          // false before that ID is used.
          _operation_id = response.DataOut;

          if (!response.Success) return false;
        }

        _account_movements = new AccountMovementsTable(CashierSession);
        _cashier_movements = new CashierMovementsTable(CashierSession);

        // When the track data has not changed, the old track is blanked. Both movements then
        // record an empty old track instead of a copy of the new one.
        if (CardData.TrackData == OldTrackData)
        {
          OldTrackData = "";
        }
        // Maps the payment method to a cashier movement type and an account movement type. With
        // the flag set, the cashier type becomes its CHIPS_ variant, except for credit card, which
        // uses PURCHASE_CREDIT_CARD either way. For example, TICKET gives CHIPS_PURCHASE_TICKET_IN
        // with the flag and TITO_TICKET_IN without, both paired with CardTicketIn. Any method not
        // listed falls to the PURCHASE_TOTAL pair with ReplacementCashier.
        switch ((PAY_MODE_CARD_REPLACEMENT)PaymentMethod)
        {
          case PAY_MODE_CARD_REPLACEMENT.CHECK:
            _cm_type = _is_player_to_company_b ? CASHIER_MOVEMENT.CHIPS_PURCHASE_CHECK : CASHIER_MOVEMENT.PURCHASE_CHECK;
            _mov_type = MovementType.Purchase;

            break;

          case PAY_MODE_CARD_REPLACEMENT.CC:
            _cm_type = CASHIER_MOVEMENT.PURCHASE_CREDIT_CARD;
            _mov_type = MovementType.CardPurchase;

            break;

          case PAY_MODE_CARD_REPLACEMENT.DEBIT_CARD:
            _cm_type = _is_player_to_company_b ? CASHIER_MOVEMENT.CHIPS_PURCHASE_DEBIT_CARD : CASHIER_MOVEMENT.PURCHASE_DEBIT_CARD;
            _mov_type = MovementType.DebitCardPurchase;

            break;

          case PAY_MODE_CARD_REPLACEMENT.TICKET:
            _cm_type = _is_player_to_company_b ? CASHIER_MOVEMENT.CHIPS_PURCHASE_TICKET_IN : CASHIER_MOVEMENT.TITO_TICKET_IN;
            _mov_type = MovementType.CardTicketIn;

            break;

          case PAY_MODE_CARD_REPLACEMENT.DIGITAL_CREDIT_CARD:
						_cm_type = _is_player_to_company_b ? CASHIER_MOVEMENT.CHIPS_PURCHASE_DIGITAL_CREDIT_CARD : CASHIER_MOVEMENT.PURCHASE_DIGITAL_CREDIT_CARD;
						_mov_type = MovementType.CardDigitalCreditCard;

						break;

          default:
            _cm_type = _is_player_to_company_b ? CASHIER_MOVEMENT.CHIPS_PURCHASE_TOTAL : CASHIER_MOVEMENT.PURCHASE_TOTAL;
            _mov_type = MovementType.ReplacementCashier;

            break;
        }

        // CardData.CurrentBalance, cast to decimal, is passed both before and after the 0 and
        // ReplacementPrice arguments.
        _account_movements.Add(_operation_id,
                                CardData.AccountId,
                                _mov_type,
                                (decimal)CardData.CurrentBalance,
                                0,
                                ReplacementPrice,
                                (decimal)CardData.CurrentBalance,
                                OldTrackData);

        // With the flag set, ReplacementPrice is split by CalculateSplit2Tax and only
        // sessionDeposit goes into the cashier movement. Without the flag, -1 is passed in that
        // position.
        Currency sessionPayment = 0;
        Currency sessionDeposit = 0;
        if (_is_player_to_company_b)
        {
          Accounts.CalculateSplit2Tax(ReplacementPrice, out sessionPayment, out sessionDeposit);
        }
        else
        {
          sessionDeposit = -1;
        }

        _cashier_movements.Add(_operation_id,
                               _cm_type,
                               ReplacementPrice,
                               CardData.AccountId,
                               CardData.TrackData,
                               OldTrackData,
                               "",
                               0,
                               0,
                               0,
                               sessionDeposit);
        // A positive exchange commission is passed to AddSubAmountInLastMov right after the single
        // cashier movement is added. A null ExchangeResult throws here and ends in the catch,
        // returning false.
        if (ExchangeResult.Comission > 0)
        {
          _cashier_movements.AddSubAmountInLastMov(ExchangeResult.Comission);
        }

        // Account movements are saved before cashier movements. If the cashier save fails, the
        // account rows have already been written on Trx, and what happens to them depends on how
        // the caller ends the transaction.
        if (!_account_movements.Save(Trx))
        {
          return false;
        }

        if (!_cashier_movements.Save(Trx))
        {
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }
  }
}
