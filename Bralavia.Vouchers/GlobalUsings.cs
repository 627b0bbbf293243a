// The voucher enums stand once, in Bralavia.Vouchers; the WELVOLIA.Common code names them without a using,
// and names Bralavia.Vouchers as "Vouchers" from inside WELVOLIA.Common, so these aliases reach every file.
global using PrintMode = Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode;
global using CashierVoucherType = Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType;
global using Vouchers = Bralavia.Vouchers;
