/*
 * Holds a cancelled row's payment method, amount and number until its group is saved.
 */
namespace WELVOLIA.Common.IFS
{
  public class IFSGroupData_Cancellation
  {
    public int payment_method { get; set; }
    public decimal price { get; set; }
    public long invoice_cancellation_number { get; set; }
  }
}
