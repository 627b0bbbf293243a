/*
 * Turns the day's entrance rows into export lines. GroupData walks the rows in the order given and
 * gathers consecutive rows with the same payment method into a group, until the method changes or
 * the running total would pass 3000. Each closed group goes to SaveGroupedData, followed by one
 * SaveCancelledData call per cancelled row of that group. Each of those calls appends two charge
 * lines and three invoice lines to the shared result. GetInvoiceType chooses the type code from
 * the payment method and the number of invoices covered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WELVOLIA.Common.IFS.Entities;

namespace WELVOLIA.Common.IFS
{
  public class IFSGroupData
  {
    /// <summary>
    /// Returns null with no error when entrances is null. If any row fails to parse, it adds the
    /// exception message to errors and returns null, dropping any lines already built.
    /// </summary>
    public IFSGroupResult GroupData(DateTime workingDay, DataTable entrances, ref IList<string> errors)
    {

      if (entrances == null)
      {
        return null;
      }

      IFSGroupResult result = new IFSGroupResult();

      try
      {

        Int32 current_payment_method = 0;
        Decimal total_import = 0;
        IList<Int32> invoices = new List<Int32>();
        IList<IFSGroupData_Cancellation> cancellation_invoice = new List<IFSGroupData_Cancellation>();

        foreach (DataRow _row in entrances.Rows)
        {

          Int32 payment_method = Int32.Parse(_row["cue_payment_method"].ToString());
          Int32 invoice = Int32.Parse(_row["cue_invoice_number"].ToString());
          Decimal total_cash_paid = 0;


          if (payment_method == 0 || payment_method == 1)
          {
            total_cash_paid = Decimal.Parse(_row["cue_ticket_entry_price_paid"].ToString());
          }
          else
          {
            total_cash_paid = Decimal.Parse(_row["cue_accounting_price"].ToString());
          }

          if (invoices.Count > 0)
          {

            // A group is closed before the current row joins. Example: a group at 2500 plus a row
            // of 600 gives 3100 > 3000, so the 2500 group is saved and a new group starts at 600.
            // A single row over 3000 still forms a group of its own.
            if (payment_method != current_payment_method || total_import + total_cash_paid > 3000)
            {

              this.SaveGroupedData(workingDay, current_payment_method, total_import, invoices, ref result);
              // Save cancellations
              foreach (IFSGroupData_Cancellation cancellation in cancellation_invoice)
              {
                this.SaveCancelledData(workingDay, cancellation.payment_method, cancellation.price, cancellation.invoice_cancellation_number, ref result);
              }

              current_payment_method = 0;
              total_import = 0;
              invoices = new List<Int32>();
              cancellation_invoice = new List<IFSGroupData_Cancellation>();
            }

          }

          // After the check, the row always joins the current or new group, so invoices is never
          // empty when a group is saved.
          current_payment_method = payment_method;
          total_import = total_import + total_cash_paid;
          invoices.Add(invoice);

          // A cancelled row still counts in the group total and invoice range. Its amount is also
          // queued so that a negative entry follows the group; a missing cancellation number
          // becomes 0.
          if (_row["cue_cancellation_datetime"] != System.DBNull.Value)
          {
            Int64 cancellation_invoice_number = 0;
            if (_row["cue_cancellation_invoice_number"] != System.DBNull.Value)
            {
              cancellation_invoice_number = Int64.Parse(_row["cue_cancellation_invoice_number"].ToString());
            }
            cancellation_invoice.Add(new IFSGroupData_Cancellation()
            {
              payment_method = payment_method,
              price = total_cash_paid,
              invoice_cancellation_number = cancellation_invoice_number
            });
          }
        }

        // Saves the last open group, which the loop leaves unsaved.
        if (entrances.Rows.Count > 0)
        {
          this.SaveGroupedData(workingDay, current_payment_method, total_import, invoices, ref result);
          // Save cancellations
          foreach (IFSGroupData_Cancellation cancellation in cancellation_invoice)
          {
            this.SaveCancelledData(workingDay, cancellation.payment_method, cancellation.price, cancellation.invoice_cancellation_number, ref result);
          }
        }
      }
      catch (Exception ex)
      {
        errors.Add(ex.Message);
        return null;
      }
      return result;
    }

    private void SaveCancelledData(DateTime workingDay, Int32 payment_method, Decimal price, Int64 invoice_number, ref IFSGroupResult result)
    {

      // Rounds to cents with Math.Round's default round-half-to-even rule, raises anything below
      // 0.01 to 0.01, then negates. For example, 12.345 becomes -12.34 and 0 becomes -0.01.
      price = Math.Round(price, 2);

      if (price < 0.01M)
      {
        price = 0.01M;
      }

      price = price * (-1);

      // An empty list makes GetInvoiceType treat the entry as a single invoice.
      String invoice_type = this.GetInvoiceType(payment_method, new List<Int32>());
      // D5 zero-pads to at least five digits, so 42 gives "AB00042".
      String invoice = "AB" + invoice_number.ToString("D5");

      result.Charges.Add(new IFSChargesResult_Debe(workingDay, payment_method, price, invoice_type, invoice));
      result.Charges.Add(new IFSChargesResult_Haber(workingDay, payment_method, price, invoice_type, invoice));
      result.Invoices.Add(new IFSInvoicesResult_TypeH(workingDay, payment_method, price, invoice_type, invoice));
      result.Invoices.Add(new IFSInvoicesResult_TypeI(workingDay, payment_method, price, invoice_type, invoice));
      result.Invoices.Add(new IFSInvoicesResult_TypeP(workingDay, payment_method, price, invoice_type, invoice));
    }

    private void SaveGroupedData(DateTime workingDay, Int32 payment_method, Decimal price, IList<Int32> invoices, ref IFSGroupResult result)
    {

      price = Math.Round(price, 2);

      if (price < 0.01M)
      {
        price = 0.01M; 
      }

      String invoice_type = this.GetInvoiceType(payment_method, invoices);
      // The reference runs from the first to the last invoice in row order, e.g. [1001, 1002,
      // 1005] gives "1001-1005"; a single invoice gives just its number.
      String invoice = invoices[0].ToString();
      if (invoices.Count > 1)
      {
        invoice = invoice + "-" + invoices[invoices.Count - 1].ToString();
      }      

      result.Charges.Add(new IFSChargesResult_Debe(workingDay, payment_method, price, invoice_type, invoice));
      result.Charges.Add(new IFSChargesResult_Haber(workingDay, payment_method, price, invoice_type, invoice));
      result.Invoices.Add(new IFSInvoicesResult_TypeH(workingDay, payment_method, price, invoice_type, invoice));
      result.Invoices.Add(new IFSInvoicesResult_TypeI(workingDay, payment_method, price, invoice_type, invoice));
      result.Invoices.Add(new IFSInvoicesResult_TypeP(workingDay, payment_method, price, invoice_type, invoice));
    }

    private String GetInvoiceType(Int32 payment_method, IList<Int32> invoices)
    {

      String invoice_type = String.Empty;

      // Zero or one invoice: methods 0 and 1 give "REC1", 2 gives "REC6", and others give "RECC".
      // Several invoices: 0 and 1 give "RECEF", and any other method gives "RECIN".
      if (invoices.Count == 1 || invoices.Count == 0)
      {
        if (payment_method == 0 || payment_method == 1)
        {
          invoice_type = "REC1";
        }
        else if (payment_method == 2)
        {
          invoice_type = "REC6";
        }
        else
        {
          invoice_type = "RECC";
        }
      }
      else
      {
        if (payment_method == 0 || payment_method == 1)
        {
          invoice_type = "RECEF";
        }
        else
        {
          invoice_type = "RECIN";
        }
      }
      return invoice_type;
    }
  }
}
