// VoucherBuilder (part): the forms that take the voucher DTOs the factories build (VoucherGiftRequestFactory,
// VoucherGiftCancellationFactory, VoucherBuilderPromoLostFactory, VoucherBuilderUndoOperationFactory,
// VoucherBuilderCashOutFactory), as GiftInstance, AccountsRedeem, the operation undo, handpays and tournament prizes
// call them inside namespace WELVOLIA.Common; each hands its fields on to the VoucherBuilder method of the same job.
using System;
using System.Collections;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common
{
  public static partial class VoucherBuilder
  {
    public static ArrayList GiftRequest(VoucherGiftRequestDto VoucherInformation, SqlTransaction SQLTransaction)
    {
      return GiftRequest(VoucherInformation.OperationId,
                         VoucherInformation.VoucherAccountInfo,
                         VoucherInformation.InitialPoints,
                         VoucherInformation.SpentPoints,
                         VoucherInformation.GiftType,
                         VoucherInformation.GiftNumber,
                         VoucherInformation.GiftName,
                         VoucherInformation.NotRedeemableCredits,
                         VoucherInformation.GiftUnits,
                         VoucherInformation.ExpirationDateTime,
                         VoucherInformation.IsGiftPromo,
                         VoucherInformation.Mode,
                         SQLTransaction);
    } // GiftRequest

    public static ArrayList GiftCancellation(VoucherGiftCancellationDto VoucherInformation, SqlTransaction SQLTransaction)
    {
      return GiftCancellation(VoucherInformation.OperationId,
                              VoucherInformation.VoucherAccountInfo,
                              VoucherInformation.InitialPoints,
                              VoucherInformation.SpentPoints,
                              VoucherInformation.GiftType,
                              VoucherInformation.GiftNumber,
                              VoucherInformation.GiftName,
                              VoucherInformation.NotRedeemableCredits,
                              VoucherInformation.GiftUnits,
                              VoucherInformation.IsGiftPromo,
                              VoucherInformation.Mode,
                              SQLTransaction);
    } // GiftCancellation

    public static Boolean PromoLost(VoucherBuilderPromoLostDto VoucherInformation, SqlTransaction SQLTransaction, out ArrayList VoucherList)
    {
      return Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherBuilder.PromoLost(VoucherInformation, SQLTransaction, out VoucherList);
    } // PromoLost

    // The cash-out vouchers of a redeem from the cashier's entity the factory keeps whole on the DTO, with the voucher id and
    // work mode the caller set on the DTO (the local payment system's reprint) and the caller's transaction. A bank check's
    // CHECK currency adds nothing the entity lacks: the voucher prints the check lines from its pay order's check payment.
    public static ArrayList CashOut(VoucherBuilderCashOutDto VoucherInformation, SqlTransaction SQLTransaction)
    {
      VoucherCashOutEntity _entity;

      _entity = VoucherInformation.CashOutEntity;
      _entity.SQLTransaction = SQLTransaction;
      _entity.VoucherId = VoucherInformation.VoucherId;
      _entity.WorkMode = VoucherInformation.WorkMode;

      return CashOut(_entity);
    } // CashOut

    // The undo's vouchers with the work mode and voucher id the undo set on the DTO (the local payment system's data thread).
    public static ArrayList UndoOperation(VoucherBuilderUndoOperationDto VoucherInformation, SqlTransaction SQLTransaction)
    {
      return UndoOperation(VoucherInformation.OperationIdToUndo,
                           VoucherInformation.CodeOperationToUndo,
                           VoucherInformation.OperationId,
                           VoucherInformation.OperationCode,
                           VoucherInformation.Mode,
                           SQLTransaction,
                           VoucherInformation.WorkMode,
                           VoucherInformation.VoucherId);
    } // UndoOperation

  } // VoucherBuilder
}
