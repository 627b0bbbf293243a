using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

// VoucherPromoLost, part added for the 006 cashier VoucherBuilder.PromoLost, which passes the operation id first;
// the voucher is the 005 one (the operation code comes from the caller, so the id is not looked up).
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
      : this(VoucherAccountInfo, AccountId, SplitInformation, Mode, Promotions, IsReward, SingleTicket, OperationCode, PromotionalTitoTicket, SQLTransaction)
    {
    }
  } // VoucherPromoLost
}
