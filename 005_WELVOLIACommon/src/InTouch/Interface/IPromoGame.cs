/*
 * Contract for a promotional game record. It combines settable configuration properties (prices
 * and their credit units, prize values, cancel and transfer options, and opened and closed images)
 * with the read-only IsNew and IsModified flags. Persistence methods come in pairs: one form works
 * on its own, and the other takes a SqlTransaction so that callers can enlist the work in their
 * own transaction. Query methods return lists of the concrete PromoGame type.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common;

namespace WELVOLIA.Common.InTouch.Interface
{
  public interface IPromoGame
  {

    int AutoCancel { get; set; }

    Currency BasePrize { get; }

    decimal CalculateTotalPriceReturn();

    bool CheckPromotionWithPromogame();

    /// <summary>
    /// Clone returns the concrete PromoGame type rather than IPromoGame, so callers get full class
    /// access to the copy.
    /// </summary>
    PromoGame Clone();

    bool Delete(SqlTransaction SqlTrx);

    string GameURL { get; set; }

    List<PromoGame> GetByGameTypeListAndPromotionId(List<PromoGame.GameType> GameTypeList, long PromotionId);

    /// <summary>
    /// Same query as the overload above, but run inside the caller's SqlTransaction.
    /// </summary>
    List<PromoGame> GetByGameTypeListAndPromotionId(List<PromoGame.GameType> GameTypeList, long PromotionId, SqlTransaction SqlTrx);

    /// <summary>
    /// Filters by both game types and prize credit types, plus a promotion id.
    /// </summary>
    List<PromoGame> GetGetComboBoxItems(List<PromoGame.GameType> GameTypeList, List<ACCOUNT_PROMO_CREDIT_TYPE> PrizeTypeList, long PromotionId);

    List<PromoGame> GetListPromoGame(SqlTransaction SqlTrans);

    MultiPromos.AccountBalance GetPriceBalance(bool IsNegative);

    MultiPromos.AccountBalance GetPriceBalanceToSubstract();

    PromoGame GetPromoGameById(long PromoGameId);

    long GiftId { get; set; }

    long Id { get; set; }

    bool InsertPromoGame(SqlTransaction SqlTrans);
    
    bool IsModified { get; }

    bool IsNew { get; }

    bool IsPromoGame { get; }

    System.DateTime LastModification { get; set; }

    System.DateTime LastUpdate { get; set; }

    bool MandatoryIC { get; set; }

    string Name { get; set; }

    Currency NetPrize { get; set; }

    decimal PercentatgeCostReturn { get; set; }

    bool PlayerCanCancel { get; set; }

    decimal Price { get; set; }

    ACCOUNT_PROMO_CREDIT_TYPE PriceUnits { get; set; }

    ACCOUNT_PROMO_CREDIT_TYPE PromoPrizeUnits { get; set; }

    long PromotionId { get; set; }

    int PromotionType { get; set; }

    Currency PyramidPrize { get; set; }

    void Reset();

    bool ReturnPrice { get; set; }

    ACCOUNT_PROMO_CREDIT_TYPE ReturnPriceUnits { get; set; }

    bool Save();

    /// <summary>
    /// Save overload that joins the caller's SqlTransaction instead of running alone.
    /// </summary>
    bool Save(SqlTransaction SqlTrx);

    bool ShowBuyDialog { get; set; }

    decimal TotalPriceCalculated { get; }

    bool TransferScreen { get; set; }

    int TransferTimeOut { get; set; }

    PromoGame.GameType Type { get; set; }

    bool UpdatePromoGame(SqlTransaction SqlTrans);

    bool GraphicsSpecified { get; set; }

    BralaviaImage ImageOpened { get; set; }

    BralaviaImage ImageClosed { get; set; }
  }
}
