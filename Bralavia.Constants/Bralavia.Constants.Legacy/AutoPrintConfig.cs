using System;
using System.Collections.Generic;
using WELVOLIA.Common;

namespace Bralavia.Constants.Legacy
{
  // Settings of the automatic printing of cashier vouchers (general params group "AutoPrintVoucher"):
  // which voucher types print, on which printers, how many per round and how often.
  public static class AutoPrintConfig
  {
    private const String GROUP_KEY = "AutoPrintVoucher";

    // Kind of voucher the auto print queues; stored in APPPV_TYPE / APPGV_TYPE.
    public enum VoucherType
    {
      CashOutReceipt = 0,
      PaymentTicket = 1
    } // VoucherType

    public enum AutoPrintStatus
    {
      Pending = 0,
      Printed = 1
    } // AutoPrintStatus

    public static Boolean CashoutPrintEnabled
    {
      get { return GeneralParam.GetBoolean(GROUP_KEY, "CashOut.Print.Enabled", false); }
    }

    public static Boolean PaymentTicketVoucherPrintEnabled
    {
      get { return GeneralParam.GetBoolean(GROUP_KEY, "PaymentTicket.Print.Enabled", false); }
    }

    // Most vouchers taken from the queue in one round.
    public static Int32 CashoutBlockTop
    {
      get { return GeneralParam.GetInt32(GROUP_KEY, "CashOut.BlockTop", 10, 1, 100); }
    }

    public static Int32 CashoutSecondsOfSleepTimeBetweenPrints
    {
      get { return GeneralParam.GetInt32(GROUP_KEY, "CashOut.SecondsOfSleepTimeBetweenPrints", 1, 1, 30); }
    }

    public static Int32 CashoutTimeSecondsPeriodForGetTickets
    {
      get { return GeneralParam.GetInt32(GROUP_KEY, "CashOut.TimeSecondsPeriodForGetTickets", 30, 15, 300); }
    }

    public static List<String> CashoutEnabledPrinters
    {
      get { return SplitPrinters(GeneralParam.GetString(GROUP_KEY, "CashOut.EnabledPrinters", String.Empty)); }
    }

    public static List<String> PaymentTicketEnabledPrinters
    {
      get { return SplitPrinters(GeneralParam.GetString(GROUP_KEY, "PaymentTicket.EnabledPrinters", String.Empty)); }
    }

    // The voucher types whose printing is switched on.
    public static List<VoucherType> TypesEnabled
    {
      get
      {
        List<VoucherType> _types;

        _types = new List<VoucherType>();
        if (CashoutPrintEnabled)
        {
          _types.Add(VoucherType.CashOutReceipt);
        }
        if (PaymentTicketVoucherPrintEnabled)
        {
          _types.Add(VoucherType.PaymentTicket);
        }

        return _types;
      }
    }

    public static List<String> GetPrintersByTypeVoucher(VoucherType Type)
    {
      switch (Type)
      {
        case VoucherType.PaymentTicket:
          return PaymentTicketEnabledPrinters;

        case VoucherType.CashOutReceipt:
        default:
          return CashoutEnabledPrinters;
      }
    } // GetPrintersByTypeVoucher

    // The printers setting is a list separated by '|'; empty entries are dropped.
    public static List<String> SplitPrinters(String Printers)
    {
      List<String> _printers;

      _printers = new List<String>();
      if (String.IsNullOrEmpty(Printers))
      {
        return _printers;
      }
      foreach (String _printer in Printers.Split('|'))
      {
        if (_printer.Trim().Length > 0)
        {
          _printers.Add(_printer.Trim());
        }
      }

      return _printers;
    } // SplitPrinters
  } // AutoPrintConfig
}
