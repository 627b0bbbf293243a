/*
 * Builds a query string from an account promotion row and two mode flags.
 */
using System;
using System.Data;

namespace WELVOLIA.Common
{
  public interface IActivePromotionQuery
  {
    String GetQuery(DataRow accountPromotion, Boolean isPendingTerminalDraw, Boolean isRedeemAndTransfer);
  }
}
