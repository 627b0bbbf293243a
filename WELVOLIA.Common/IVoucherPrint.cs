/*
 * Voucher printing contract: build a preview file from a list of vouchers, or print a list, a
 * voucher id, or a Voucher instance. The overloads add background, copy, operation-code or
 * print-parameter options.
 */
using System.Collections;

namespace WELVOLIA.Common
{
  public interface IVoucherPrint
  { 
    string GenerateFileForPreview(ArrayList VouchersList);

    void Print(ArrayList VouchersList);

    void Print(ArrayList VouchersList, bool IsBackground);

    void Print(ArrayList VouchersList, ref PrintParameters PrintParameters);

    void Print(long voucherID);

    void Print(long voucherID, OperationCode operationCode);

    void Print(Voucher VoucherInstance);

    void Print(Voucher VoucherInstance, bool IsCopy);
  }
}
