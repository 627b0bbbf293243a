/*
 * Settles a withdrawal request for one account inside a single DB_TRX. It loads the account's card
 * data, refuses when the card is logged in, and reads the split parameters. It then computes a
 * total-redeem cash amount from the account balance and truncated points. One credit redeem runs
 * through the transaction's SqlTransaction, and which kind depends on whether the requested Amount
 * equals the computed after-tax total. The method returns true only when that redeem succeeds and
 * Commit returns true; exceptions are logged and give false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common.ExternalPaymentAndSaleValidation;
using Bralavia.Logger;
using Bralavia.Enums;
using Bralavia.Constants.Legacy;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using WELVOLIA.Common.MultiPromos;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Database;

namespace WELVOLIA.Common.OCL.Implementation
{
  class OCLDataCenterRequest_Withdrawal : OCLDataCenterRequests
  {
    /// <summary>
    /// Requested amount. It is compared with the computed after-tax total to pick the redeem path,
    /// and it is the amount passed to the redeem on both paths.
    /// </summary>
    private Currency m_amount;
    private Int64 m_provider_id;
    private Int64 m_account_id;

    public Currency Amount { get { return this.m_amount; } set { this.m_amount = value; } }
    public Int64 Provider_Id { get { return this.m_provider_id; } set { this.m_provider_id = value; } }
    public Int64 Account_Id { get { return this.m_account_id; } set { this.m_account_id = value; } }

    /// <summary>
    /// Returns false when the card is logged in, the split read or cash calculation fails, the
    /// redeem fails, or an exception occurs. Each of these exits leaves without calling Commit.
    /// </summary>
    public override Boolean ProcessDatacenterRequest()
    {
      PaymentOrder _payment_order = new PaymentOrder();
      CardData _card_data = new CardData();
      TypeSplitsDto _split_data;
      TYPE_CASH_REDEEM _cash_redeem;
      TYPE_CASH_REDEEM _cash_redeem_for_taxes;
      TYPE_CASH_REDEEM _cash_amount;
      ArrayList _output_voucher;
      Boolean _is_mb;
      Currency _generated_won_lock;
      CashierSessionInfo _csm_sys_user;
      ISplitController _spc;

      Int64 _sequence_id;

      PromoBalance _after_taxes_promo_balance;

      List<VoucherValidationNumber> _cage_denominations;
      PromoBalance _pb;

      // Passed by ref into DB_CardCreditRedeem, starting from zero.
      _sequence_id = 0;

      try
      {
        // Every redeem write below runs on _db_trx.SqlTransaction, so its work is committed only
        // through the Commit calls in the success branches.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _csm_sys_user = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_OCL);

          CardData.DB_CardGetAllData(this.m_account_id, _card_data);
          Boolean _sas_accounting_decimals = true;

          _cage_denominations = new List<VoucherValidationNumber>();

          var split = new CashAmount();

          // A logged-in card is refused before any split or balance work is done.
          if (_card_data.IsLoggedIn)
          {
            return false;
          }

          _spc = new SplitController(Log.GetLogger());
          var respSplitData = _spc.SplitBusinessLogic.ReadSplitParameters();

          if (!respSplitData.Success)
          {
            return false;
          }

          _split_data = respSplitData.DataOut;
          // The promo balance is built from the account balance and the truncated player-tracking
          // points, converted to Decimal.
          _pb = new PromoBalance(_card_data.AccountBalance, (Decimal)_card_data.PlayerTracking.TruncatedPoints);

          // Only _cash_redeem is read later; its TotalRedeemAfterTaxes decides the path below.
          if (!split.CalculateCashAmount(CASH_MODE.TOTAL_REDEEM, _split_data, _pb, 0, false, false, false, _card_data,
            out _after_taxes_promo_balance, out _cash_redeem, out _cash_redeem_for_taxes, out _cash_amount,
            new List<VoucherValidationNumber>(), false))
          {
            return false;
          }

          var _error = "";

          // Mismatch path. For example, a computed total of 100 with a requested Amount of 40
          // redeems 40 with CASH_MODE.NONE, no withhold and AGENA_CREDIT_FOOD.
          if (_cash_redeem.TotalRedeemAfterTaxes != this.m_amount)
          {//CreditLines
            if (AccountsRedeem.DB_CardCreditRedeem(this.m_account_id, null,
                                                    _payment_order, this.Amount, CASH_MODE.NONE,
                                                    _cage_denominations, CreditRedeemSourceOperationType.CreditLines, null,
                                                    OperationCode.AGENA_CREDIT_FOOD, _db_trx.SqlTransaction, _sas_accounting_decimals, _csm_sys_user,
                                               out _generated_won_lock, out _output_voucher, out _is_mb, out _error, ref _sequence_id))
            {
              return _db_trx.Commit();
            }
            else
            {
              return false;
            }
          }

          // Only in_account is set; paramsTicket.withhold is passed as whatever the new object
          // holds.
          var paramsTicket = new ParamsTicketOperation();

          paramsTicket.in_account = _card_data;

          // The requested amount equals the full after-tax total, so a total redeem is made under
          // CASH_WITHDRAWAL.
          if (AccountsRedeem.DB_CardCreditRedeem(this.m_account_id, paramsTicket.withhold,
                                                 _payment_order, this.Amount, CASH_MODE.TOTAL_REDEEM,
                                                 _cage_denominations, CreditRedeemSourceOperationType.CreditLines, null,
                                                 OperationCode.CASH_WITHDRAWAL, _db_trx.SqlTransaction, _sas_accounting_decimals, _csm_sys_user,
                                         out _generated_won_lock, out _output_voucher, out _is_mb, out _error, ref _sequence_id))
          {
            return _db_trx.Commit();
          }

          return false;
        }
      }
      catch (Exception _ex)
      {
        // Logged only; control falls through to return false.
        Log.Exception(_ex);
      }

      return false;
    } // ProcessDatacenterRequest
  }
}
