using System;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics
{
  // A voucher of the voucher library: the cashier's HTML voucher (template, placeholders, save and
  // print) built from a voucher information object.
  public class Voucher : WELVOLIA.CommonA.Voucher
  {
    public Voucher()
      : base()
    {
    }

    public Voucher(Int64 OperationId, PrintMode Mode, WELVOLIA.Common.OperationCode OperationCode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, OperationCode, SQLTransaction)
    {
    }

    // A plain voucher of the type and mode VoucherFactory sets (e.g. the entrance voucher read back by id).
    public Voucher(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherDto VoucherInformation, SqlTransaction SQLTransaction)
      : base(VoucherInformation.OperationId, VoucherInformation.Mode, VoucherInformation.CashierVoucherType, SQLTransaction)
    {
    }

    // Template, header/footer of the voucher type, and the common data (header, date, cashier, footer).
    protected void LoadVoucherTemplate(String TemplateName)
    {
      LoadVoucher(TemplateName);
      LoadVoucherGeneralData(true, false);
    } // LoadVoucherTemplate
  } // Voucher
}
