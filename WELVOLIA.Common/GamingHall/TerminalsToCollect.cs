/*
 * Builds a cashier voucher in HTML that lists gaming hall terminals to collect, with each
 * terminal's expected and deposited amounts and the totals for both. GenerateCollectVoucher first
 * gets the user's full name from GetFullNameUser, then has a factory create a preview voucher
 * inside a short database transaction. It then fills the voucher's template placeholders for the
 * header, one row per terminal, and the total block. The two running totals also pass through
 * Calcular, which derives the extra figure given to the total factory.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;
using WELVOLIA.Common;
using WELVOLIA.CommonA.GamingHall;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using static WELVOLIA.Common.OperationVoucherParams;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.VouchersParams;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.CashierVoucher;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.GamingHall
{
  public class TerminalsToCollect
  {
    /// <summary>
    /// Voucher is set only near the end. If an exception is thrown before that, it is logged,
    /// Voucher stays null and the method still returns true.
    /// </summary>
    public Boolean GenerateCollectVoucher(List<GamingHallTerminalCollect> GamingHallTerminalToCollect, Int64 UserId, String VenueName, out VoucherTerminalsToCollect Voucher)
    {
      VoucherTerminalsToCollect Voucher_cashier;
      String _voucherDetail;
      VoucherTerminalsToCollectDetailHeader _voucherHeader;
      VoucherTerminalsToCollectTotalAmount _voucherTotalAmount;

      decimal _actual_expected_amount;
      decimal _actual_deposit_amount;
      decimal _total_expected_amount;
      decimal _total_deposit_amount;

      String _userName;

      _userName = "";

      _actual_expected_amount = 0;
      _actual_deposit_amount = 0;
      _total_expected_amount = 0;
      _total_deposit_amount = 0;
      StringBuilder _sb;
      _sb = new StringBuilder();

      Voucher = null;

      try
      {
        // Holds an empty string when the user row is missing or the lookup fails, so the voucher
        // then prints a blank name.
        _userName = GetFullNameUser(UserId);

        VoucherTerminalsToCollectFactory _temporal = new VoucherTerminalsToCollectFactory();
        VoucherTerminalsToCollectDto voucherTerminalToCollect = null;
        // This transaction covers only the factory call and is disposed right after it.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // Passes 0 as the first argument and requests preview print mode.
          voucherTerminalToCollect = _temporal.Create(0, PrintMode.Preview, OperationCode.COLLECT, CashierVoucherType.TerminalsToCollect, _userName, VenueName, _db_trx.SqlTransaction);
        }

        Voucher_cashier = new VoucherTerminalsToCollect(voucherTerminalToCollect);


        Voucher_cashier.VoucherParams = new VoucherParameters(true, false, PrinterWidthType.TYPE_80MM, false, false, "", VOUCHER_CATEGORY.VOUCHER_AMOUNT);
        Voucher_cashier.PrintVoucher = true;
        Voucher_cashier.NumPendingCopies = 1;

        // With an empty list the header parameter is never set, but the detail and total
        // parameters still are, with an empty detail and zero totals.
        if (GamingHallTerminalToCollect.Count > 0)
        {
          _voucherHeader = new VoucherTerminalsToCollectDetailHeader(
            new VoucherTerminalsToCollectDetailHeaderFactory().Create(GamingHallTerminalToCollect.Count));

          Voucher_cashier.SetParameterValue("@VOUCHER_TERMINALS_COLLECT_DETAIL_HEADER", _voucherHeader.VoucherHTML);
        }

        // Reads the row template once and reuses it for every terminal.
        _voucherDetail = new VoucherTerminalsToCollectDetail().VoucherHTML;

        //Load terminals to collect
        foreach (GamingHallTerminalCollect _terminal in GamingHallTerminalToCollect)
        {
          // Each terminal's expected amount comes from GamingHallLocalCollectionBL with the flag
          // set to true. It is added to the running total together with the terminal's operational
          // deposit total.
          _actual_expected_amount = GamingHallLocalCollectionBL.GetRealExpectedAmountForTerminal(_terminal, true);
          _actual_deposit_amount = _terminal.OperationalDepositMoneyAmount.Total;

          _total_expected_amount += _actual_expected_amount;
          _total_deposit_amount += _actual_deposit_amount;

          // Strings are immutable, so each Replace works on a copy and the shared template keeps
          // its placeholders for the next terminal.
          var terminalToPrint = _voucherDetail;
          terminalToPrint = terminalToPrint.Replace("@VOUCHER_TERMINAL_COLLECT_NAME", _terminal.TerminalName);
          // Uses the "C2" currency format, so the output depends on the current culture.
          terminalToPrint = terminalToPrint.Replace("@VOUCHER_COLLECT_EXPECTED_AMOUNT", _actual_expected_amount.ToString("C2"));
          terminalToPrint = terminalToPrint.Replace("@VOUCHER_COLLECT_DEPOSIT_AMOUNT", _actual_deposit_amount.ToString("C2"));

          _sb.AppendLine(terminalToPrint);
        }

        // All rows are joined with line breaks into a single parameter value.
        Voucher_cashier.SetParameterValue("@VOUCHER_TERMINALS_COLLECT_DETAIL", _sb.ToString());

        _voucherTotalAmount = new VoucherTerminalsToCollectTotalAmount(
              new VoucherTerminalsToCollectTotalAmountFactory().Create(
                Calcular(_total_expected_amount, _total_deposit_amount),
                  _total_expected_amount, _total_deposit_amount));

        Voucher_cashier.SetParameterValue("@VOUCHER_TERMINALS_COLLECT_TOTAL_AMOUNT", _voucherTotalAmount.VoucherHTML);

        Voucher_cashier.AddString("VOUCHER_TERMINALS_COLLECT_DETAIL", "");

        Voucher = Voucher_cashier;

        if (Voucher == null)
        {
          Log.Message("Error on GenerateVoucher: It failed to generate the voucher");

          return false;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return true;
    }

    // PURPOSE: Retrieve user. 
    public string GetFullNameUser(long UserId)
    {
      StringBuilder _sql_str;
      _sql_str = new StringBuilder();
      _sql_str.AppendLine("   SELECT GU_FULL_NAME              ");
      _sql_str.AppendLine("   FROM   GUI_USERS                 ");
      _sql_str.AppendLine("   WHERE  GU_USER_ID = @pUserId   ");
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // Runs the query on the transaction's own connection so that the command joins that
          // transaction.
          using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = UserId;

            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              if (_reader.Read())
              {
                // Only the first row is read, and the name is converted with ToString.
                return _reader["GU_FULL_NAME"].ToString();
              }
            }
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        // SqlClient reports a timeout as number -2. Timeouts are not logged, and the method falls
        // through to return an empty string.
        if (_sql_ex.Number != -2)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString()
                    + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return "";
    }

    // PURPOSE: Calculate
    private decimal Calcular(decimal Numero1, decimal Numero2)
    {
      // Combines the two totals in one of two ways. Whenever the second value is negative, or the
      // first is negative and the second positive, it adds them. Otherwise it subtracts the second
      // from the first.
      decimal Resultado;
      Resultado = 0;
      // Multiply by -1 when decimals are negative for correct sum amount
      if (Numero1 < 0 && Numero2 > 0)
      {
        // For example, -50 and 30 give -20.
        Resultado = Numero1 + Numero2;
      }
      else if (Numero1 < 0 && Numero2 < 0)
      {
        Resultado = Numero1 + Numero2;
      }
      else if (Numero1 > 0 && Numero2 < 0)
      {
        // For example, 100 and -30 give 100 - 30 = 70, the same as adding them.
        Resultado = Numero1 - Numero2 * -1;
      }
      else
      {
        // Also reached when either value is zero. For example, 100 and 30 give 70, and 0 and -30
        // give 30.
        Resultado = Numero1 - Numero2;
      }
      return Resultado;
    }
  }
}
