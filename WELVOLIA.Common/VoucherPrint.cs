/*
 * Static facade that sends every voucher printing and preview call to one shared IVoucherPrint
 * implementation. A CommonPrint is created on first use unless the setter has already supplied
 * one, so callers can swap the implementation before printing.
 */
using System;
using System.Collections;

namespace WELVOLIA.Common
{
  public static class VoucherPrint
  {
    /// <summary>
    /// Shared by all callers and null until the first get or set.
    /// </summary>
    private static IVoucherPrint _instance;

    public static IVoucherPrint Instance
    {
      get
      {
        if(_instance == null) 
        {
          _instance = new CommonPrint();
        }
        return _instance;
      }
      // Setting null makes the next get create a fresh CommonPrint.
      set => _instance = value;
    }

    public static string GenerateFileForPreview(ArrayList VouchersList) => Instance.GenerateFileForPreview(VouchersList);

    public static void Print(ArrayList VouchersList) => 
      Instance.Print(VouchersList);

    public static void Print(ArrayList VouchersList, bool IsBackground) => 
      Instance.Print(VouchersList, IsBackground);

    /// <summary>
    /// Passed by ref, so any replacement the implementation assigns reaches the caller's variable.
    /// </summary>
    public static void Print(ArrayList VouchersList, ref PrintParameters PrintParameters) => 
      Instance.Print(VouchersList, ref PrintParameters);

    public static void Print(Int64 voucherID) => 
      Instance.Print(voucherID);

    public static void Print(Int64 voucherID, OperationCode operationCode) => 
      Instance.Print(voucherID, operationCode);

    public static void Print(Voucher VoucherInstance) => Instance.Print(VoucherInstance);

    public static void Print(Voucher VoucherInstance, Boolean IsCopy) => Instance.Print(VoucherInstance, IsCopy);

  }
}
