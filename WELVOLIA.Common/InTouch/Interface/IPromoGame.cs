/*
 * Contract for a promotional game record: its configuration properties, lookups by id, by
 * promotion and by game type, and persistence through insert, update, delete and save. The write
 * calls return a bool for success, and several data calls take a SqlTransaction so more than one
 * write can share it; Save and GetByGameTypeListAndPromotionId come in forms both with and without
 * one. IsNew and IsModified are read-only, so only the implementing class decides them.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System;
using WELVOLIA.Common.MultiPromos;

namespace WELVOLIA.Common.InTouch.Interface
{
    public interface IPromoGame
    {
        int AutoCancel { get; set; }

        Currency BasePrize { get; }

        decimal CalculateTotalPriceReturn();

        bool CheckPromotionWithPromogame();

        /// <summary>
        /// Returns the concrete PromoGame rather than IPromoGame, so code that clones depends on
        /// that class.
        /// </summary>
        PromoGame Clone();

        bool Delete(SqlTransaction SqlTrx);

        string GameURL { get; set; }

        /// <summary>
        /// Filters by several game types at once within one promotion; the overload below also
        /// takes the caller's transaction.
        /// </summary>
        List<PromoGame> GetByGameTypeListAndPromotionId(List<PromoGame.GameType> GameTypeList, Int64 PromotionId);

        List<PromoGame> GetByGameTypeListAndPromotionId(List<PromoGame.GameType> GameTypeList, Int64 PromotionId, SqlTransaction SqlTrx);

        /// <summary>
        /// Adds a filter on prize credit types to the game type and promotion filters.
        /// </summary>
        List<PromoGame> GetGetComboBoxItems(List<PromoGame.GameType> GameTypeList, List<ACCOUNT_PROMO_CREDIT_TYPE> PrizeTypeList, Int64 PromotionId);

        List<PromoGame> GetListPromoGame(SqlTransaction SqlTrans);

        AccountBalance GetPriceBalance(bool IsNegative);
        AccountBalance GetPriceBalanceToSubstract();

        PromoGame GetPromoGameById(Int64 PromoGameId);

        Int64 GiftId { get; set; }

        Int64 Id { get; set; }

        bool InsertPromoGame(SqlTransaction SqlTrans);

        bool IsModified { get; }

        bool IsNew { get; }

        bool IsPromoGame { get; }

        DateTime LastModification { get; set; }

        DateTime LastUpdate { get; set; }

        bool MandatoryIC { get; set; }

        string Name { get; set; }

        Currency NetPrize { get; set; }

        decimal PercentatgeCostReturn { get; set; }

        bool PlayerCanCancel { get; set; }

        decimal Price { get; set; }

        /// <summary>
        /// Price, promo prize and returned price each carry their own ACCOUNT_PROMO_CREDIT_TYPE
        /// unit, set separately here and below.
        /// </summary>
        ACCOUNT_PROMO_CREDIT_TYPE PriceUnits { get; set; }

        ACCOUNT_PROMO_CREDIT_TYPE PromoPrizeUnits { get; set; }

        Int64 PromotionId { get; set; }

        int PromotionType { get; set; }

        Currency PyramidPrize { get; set; }

        void Reset();
        bool ReturnPrice { get; set; }

        ACCOUNT_PROMO_CREDIT_TYPE ReturnPriceUnits { get; set; }

        bool Save();
        
        bool Save(SqlTransaction SqlTrx);

        bool ShowBuyDialog { get; set; }

        /// <summary>
        /// Read-only, so it can only be obtained and not assigned through this interface.
        /// </summary>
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
