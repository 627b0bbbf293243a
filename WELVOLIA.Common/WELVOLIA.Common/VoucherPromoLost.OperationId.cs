using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

// VoucherPromoLost (part): the form the cashier VoucherBuilder.PromoLost calls, which passes the operation id first;
// the voucher is the usual one, given the id (the voucher base takes the operation's code from it when the caller's is NOT_SET).
namespace WELVOLIA.Common
{
  public partial class VoucherPromoLost
  {
    public VoucherPromoLost(Int64 OperationId,
                            String[] VoucherAccountInfo,
                            Int64 AccountId,
                            TYPE_SPLITS SplitInformation,
                            PrintMode Mode,
                            DataTable Promotions,
                            Boolean IsReward,
                            Boolean SingleTicket,
                            OperationCode OperationCode,
                            String PromotionalTitoTicket,
                            SqlTransaction SQLTransaction)
      : this(VoucherAccountInfo, AccountId, SplitInformation, Mode, Promotions, IsReward, SingleTicket, OperationCode, PromotionalTitoTicket, SQLTransaction, OperationId)
    {
    }
  } // VoucherPromoLost
}
