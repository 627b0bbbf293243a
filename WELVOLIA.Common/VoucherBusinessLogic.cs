/*
 * Creates cashier voucher rows and reads the header, footer and print setting used to print them.
 * VoucherPrintInit inserts a row inside the caller's transaction, keeps the new identity and then
 * fills the header, footer and print flag through GetVoucherInformation. VoucherSetHtml later
 * stores the rendered HTML and an operation id against that voucher id. The print flag comes from
 * an environment variable when it is defined, otherwise from a general parameter. Header and
 * footer texts are looked up under a key specific to the voucher type, falling back to a generic
 * key.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using WELVOLIA.CommonA;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.CommonA
{
  public class VoucherBusinessLogic
  {
    /// <summary>
    /// Returns the new voucher id, or 0 when the insert does not report exactly one affected row;
    /// in that case Header and Footer stay empty and Print stays false.
    /// </summary>
    public static Int64 VoucherPrintInit (Int64    SessionId,
                                          Int32    UserId,
                                          String   UserName,
                                          Int32    TerminalId,
                                          String   TerminalName,
                                          SqlTransaction SqlTrx,
                                          CashierVoucherType   Type,
                                          OperationCode OperationCode,
                                          out String   Header,
                                          out String   Footer,
                                          out Boolean  Print)
    {
      Int64 _voucher_id;

      StringBuilder _sql;

      Header = "";
      Footer = "";
      Print  = false;

      _sql = new StringBuilder ();

      if (WELVOLIA.CommonA.Misc.IsVenueEnabled()) 
      {
        _sql.AppendLine("INSERT INTO   cashier_vouchers ( cv_session_id, cv_user_id, cv_user_name, cv_cashier_id, cv_cashier_name, cv_venue_id ) ");
        _sql.AppendLine("     VALUES                    ( @p0, @p1, @p2, @p3, @p4, @p5 )  ");
        _sql.AppendLine("        SET    @p6 = SCOPE_IDENTITY() ");
      }
      else
      {
        _sql.AppendLine("INSERT INTO   cashier_vouchers ( cv_session_id, cv_user_id, cv_user_name, cv_cashier_id, cv_cashier_name ) ");
        _sql.AppendLine("     VALUES                    ( @p0, @p1, @p2, @p3, @p4 )  ");
        _sql.AppendLine("        SET    @p5 = SCOPE_IDENTITY() ");
      }

      using (SqlCommand _cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
      {
        // A zero id is stored as NULL rather than 0, while a null name below is stored as an empty
        // string.
        if (SessionId == 0)
        {
          _cmd.Parameters.Add("@p0", SqlDbType.BigInt).Value = DBNull.Value;
        }
        else
        {
          _cmd.Parameters.Add("@p0", SqlDbType.BigInt).Value = SessionId;
        }
        if (UserId == 0)
        {
          _cmd.Parameters.Add("@p1", SqlDbType.Int).Value = DBNull.Value;
        }
        else
        {
          _cmd.Parameters.Add("@p1", SqlDbType.Int).Value = UserId;
        }
        if (UserName == null)
        {
          _cmd.Parameters.Add("@p2", SqlDbType.NVarChar, 50).Value = "";
        }
        else
        {
          _cmd.Parameters.Add("@p2", SqlDbType.NVarChar, 50).Value = UserName;
        }
        if (TerminalId == 0)
        {
          _cmd.Parameters.Add("@p3", SqlDbType.Int).Value = DBNull.Value;
        }
        else
        {
          _cmd.Parameters.Add("@p3", SqlDbType.Int).Value = TerminalId;
        }
        if (TerminalName == null)
        {
          _cmd.Parameters.Add("@p4", SqlDbType.NVarChar, 50).Value = "";
        }
        else
        {
          _cmd.Parameters.Add("@p4", SqlDbType.NVarChar, 50).Value = TerminalName;
        }

        SqlParameter _outputId;

        if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
        {
          // The venue is looked up from the terminal id inside the same transaction, so it sees
          // rows that transaction has not yet committed.
          _cmd.Parameters.Add("@p5", SqlDbType.Int).Value = SharedFunctions.GetVenueID(TerminalId, SqlTrx);
          _outputId = _cmd.Parameters.Add("@p6", SqlDbType.BigInt);
        }
        else
        {
          _outputId = _cmd.Parameters.Add("@p5", SqlDbType.BigInt);
        }

        _outputId.Direction = ParameterDirection.Output;

        // Only the INSERT counts toward the affected rows; the SET that reads SCOPE_IDENTITY adds
        // nothing, so a successful call returns 1.
        if (_cmd.ExecuteNonQuery() != 1)
        {
          Bralavia.Logger.Log.Error("VoucherInit. New voucher id couldn´t be retrieved.");

          return 0;
        }

        // The output parameter is typed BigInt, so the identity arrives as a long and the cast
        // succeeds once the insert has run.
        _voucher_id = (Int64)_outputId.Value;
      }

      // This runs only after a successful insert, so a failed insert never reads the texts or the
      // print flag.
      GetVoucherInformation(SqlTrx, Type, out Header, out Footer, out Print);

      return _voucher_id;
    } // VoucherPrintInit

    public static void GetVoucherInformation (SqlTransaction SqlTrx, CashierVoucherType Type, out String Header, out String Footer, out Boolean Print)
    {
      Footer  = GetCashierVoucherText (Type, CashierVoucherField.Footer);
      Header  = GetCashierVoucherText (Type, CashierVoucherField.Header);
      Print   = GetPrintVoucher (SqlTrx);
    }

    /// <summary>
    /// Returns false when no row has this voucher id, for example when VoucherPrintInit returned 0.
    /// </summary>
    public static Boolean VoucherSetHtml(Int64 VoucherId, Int64 OperationId, String Html, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      
      _sb = new StringBuilder ();
      _sb.AppendLine("  UPDATE   cashier_vouchers               ");
      _sb.AppendLine("     SET   cv_html         = @pHtml       ");
      _sb.AppendLine("       ,   cv_operation_id = @pOperationId ");
      _sb.AppendLine("   WHERE   cv_voucher_id   = @pVoucherId   ");


      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx)) 
      {
        _cmd.Parameters.Add ("@pHtml", SqlDbType.NVarChar, int.MaxValue, "cv_html").Value  = Html;
        _cmd.Parameters.Add ("@pOperationId", SqlDbType.BigInt, 8, "cv_operation_id").Value = OperationId;
        _cmd.Parameters.Add ("@pVoucherId", SqlDbType.BigInt, 8, "cv_voucher_id").Value    = VoucherId;

        if (_cmd.ExecuteNonQuery() != 1)
        {
          return false;
        }
      }

      return true;
    } // VoucherSetHtml

    /// <summary>
    /// Opens its own connection and transaction for callers that have none. Any exception is logged
    /// and gives false.
    /// </summary>
    public static Boolean GetPrintVoucher()
    {
      SqlConnection _db_trx;
      SqlTransaction _sql_trx;

      _db_trx = null;
      _sql_trx = null;

      try
      {
        // Open trans
        _db_trx = Bralavia.Database.WGDB.Connection(null);
        _sql_trx = _db_trx.BeginTransaction();

        Boolean _result = GetPrintVoucher(_sql_trx);
       
        _sql_trx.Commit();

        return _result;
      }
      catch (Exception _ex)
      {
        Bralavia.Logger.Log.Exception (_ex);

        return false;
      }
      finally
      {
        // After a successful Commit the transaction's Connection is null, so the rollback runs
        // only when an error came before the commit.
        if (_sql_trx != null)
        {
          if (_sql_trx.Connection != null)
          {
            try
            {
              _sql_trx.Rollback();
            }
            catch
            { }
          }

          _sql_trx.Dispose();
          _sql_trx = null;
        }

        if (_db_trx != null)
        {
          try
          {
            _db_trx.Close();
          }
          catch 
          { }

          _db_trx = null;
        }
      }

    } // GetPrintVoucher

    /// <summary>
    /// The environment variable CASHIER_VOUCHER_PRINT, when defined even as an empty string,
    /// replaces the general parameter. Only a value equal to "1" turns printing on.
    /// </summary>
    public static Boolean GetPrintVoucher(SqlTransaction SqlTrx)
    {
      String _print;

      _print = "";

      try
      {
        String _print_env = Environment.GetEnvironmentVariable("CASHIER_VOUCHER_PRINT");

        if (_print_env != null)
        {
          return (Resource.GetCompareInfo().Compare(_print_env, "1") == 0);
        }

        // If reading the parameter throws, _print stays empty and the result is false.
        _print = GeneralParam.Value("Cashier.Voucher", "Print");
      }
      catch (Exception _ex)
      {
        Bralavia.Logger.Log.Exception (_ex);
      }

      return (Resource.GetCompareInfo().Compare(_print, "1") == 0);
    } // GetPrintVoucher


    /// <summary>
    /// Builds the lookup key as prefix plus "." plus the field name. For example, CashDeskClose
    /// with Header gives "MobileBank.Closing.Header". CreditCancel has an empty prefix, so its key
    /// is just "Header". Card deposits and card adds share a prefix chosen by the
    /// IsCardPlayerToCompanyB setting. Any other type uses its enum name as the prefix.
    /// </summary>
    private static String GetCashierVoucherText (CashierVoucherType Type, CashierVoucherField Field)
    {
      string _mod;
      string _concept;

      switch (Type)
      {
        case CashierVoucherType.CreditCancel:
          {
            _mod = "";

            break;
          }
        case CashierVoucherType.SalesLimitChange:
          {
            _mod = "MobileBank.SalesLimitChange";

            break;
          }
        case CashierVoucherType.CashDeskOpen:
          {
            _mod = "MobileBank.Deposit";

            break;
          }
        case CashierVoucherType.CashDeskClose:
          {
            _mod = "MobileBank.Closing";

            break;
          }
        case CashierVoucherType.CardDeposit:
        case CashierVoucherType.CardAdd:
        {
          if (WELVOLIA.CommonA.Misc.IsCardPlayerToCompanyB())
          {
            _mod = "Voucher.B";
          }
          else
          {
            _mod = "Voucher.A";
          }
          break;
        }
        default:
          {
            _mod = Type.ToString();

            break;
          }
      }

      _concept = Field.ToString();

      string _find;

      _find = _concept;

      if (!String.IsNullOrEmpty(_mod))
      {
        _find = _mod + "." + _concept;
      }

      string _text = GeneralParam.Value ("Cashier.Voucher", _find);

      // An empty type-specific text falls back to the generic "Header" or "Footer" entry. For
      // CreditCancel this repeats the same lookup.
      if (String.IsNullOrEmpty(_text))
      {
        _text = GeneralParam.Value("Cashier.Voucher", _concept);
      }

      return _text;
    } // GetCashierVoucherText

  }
}
