/*
 * Extension methods that fold lists of icons, promo games, terminal draw games, recharges and
 * prize-plan details into single values. Totals are sums over every element starting from zero, so
 * an empty list yields zero. Many single-value getters take the first element's value and return a
 * default (0, Unknown, empty string or false) for an empty list, while GetGameType and
 * GetPriceUnits instead require every element to agree. The game-level totals call the
 * recharge-level extensions on each game's Recharges, so a game total is a sum of per-game
 * recharge sums.
 */
namespace WELVOLIA.Common.InTouch
{
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System;
    using WELVOLIA.Common.TerminalDraw.Persistence;

    public static class ExtensionMethods
    {
        #region [list<PlayerLevelIcon> extension methods]

        /// <summary>
        /// Clone icons
        /// </summary>        
        public static List<PlayerLevelIcon> Clone(this List<PlayerLevelIcon> PlayerLevelIcon)
        {
            List<PlayerLevelIcon> _clone;

            _clone
                = new List<PlayerLevelIcon>();

            // Builds a new list holding each icon's own Clone result in the same order; the source
            // list is not changed.
            foreach (PlayerLevelIcon _item in PlayerLevelIcon)
            {
                _clone.Add(_item.Clone());
            }
            return _clone;

        }

        /// <summary>
        /// Save icons list
        /// </summary>
        public static List<PlayerLevelIcon> Save(this List<PlayerLevelIcon> PlayerLevelIconList, SqlTransaction SqlTrx)
        {
            // Saves each icon in list order on the caller's transaction and returns the same list
            // instance, so a call can be chained.
            foreach (PlayerLevelIcon _icon in PlayerLevelIconList)
            {
                _icon.Save(SqlTrx);
            }
            return PlayerLevelIconList;

        }

        /// <summary>
        /// Get player level icon by level
        /// </summary>
        public static PlayerLevelIcon GetIconByLevel(this List<PlayerLevelIcon> PlayerLevelIconList, PlayerLevelIcon.TypePlayerLevel Level)
        {
            foreach (PlayerLevelIcon _icon in PlayerLevelIconList)
            {
                // Returns the first icon, in list order, whose Level passes ExistsLevelInMask
                // against the requested level; later icons that would also match are never
                // reached, and null comes back when none match or the list is empty.
                if (PlayerLevelIcon.ExistsLevelInMask(Level, (Int32)_icon.Level))
                {
                    return _icon;
                }

            }
            return null;

        }

        /// <summary>
        /// Get player level icon by index
        /// </summary>
        public static PlayerLevelIcon GetIconByIndex(this List<PlayerLevelIcon> PlayerLevelIconList, Int32 Index)
        {
            foreach (PlayerLevelIcon _icon in PlayerLevelIconList)
            {
                // Exact Index match; the first hit wins and null means no icon has that index.
                if (_icon.Index == Index)
                {
                    return _icon;
                }

            }
            return null;

        }
        #endregion
        
        #region [list<PromoGame> extension methods]
        public static Currency NetPrize(this List<PromoGame> PromoGames)
        {
            Currency _amount;
            // The sum starts from integer zero converted to Currency, so an empty list gives zero;
            // TotalPrice and TotalBasePrize below follow the same pattern with Price and
            // BasePrize.
            _amount = 0;
            foreach (var _promo in PromoGames)
            {
                _amount += _promo.NetPrize;
            }
            return _amount;

        }

        public static Currency TotalPrice(this List<PromoGame> PromoGames)
        {
            Currency _amount;
            _amount = 0;
            foreach (var _promo in PromoGames)
            {
                _amount += _promo.Price;
            }
            return _amount;

        }

        public static Currency TotalBasePrize(this List<PromoGame> PromoGames)
        {
            Currency _amount;
            _amount = 0;
            foreach (var _promo in PromoGames)
            {
                _amount += _promo.BasePrize;
            }
            return _amount;

        }

        public static Boolean ShowBuyDialog(this List<PromoGame> PromoGames)
        {
            foreach (var _promo in PromoGames)
            {
                // The loop returns on its first pass, so only the first game's flag counts; an
                // empty list yields false.
                return _promo.ShowBuyDialog;
            }
            return false;

        }
        public static ACCOUNT_PROMO_CREDIT_TYPE ReturnPriceCreditType(this List<PromoGame> PromoGames)
        {
            // Only the first game's ReturnPriceUnits is used; UNKNOWN when there are no games.
            if (PromoGames.Count>0)
            {
                return PromoGames[0].ReturnPriceUnits;
            }
            return ACCOUNT_PROMO_CREDIT_TYPE.UNKNOWN;

        }

        public static PromoGame.GameType GetGameType(this List<PromoGame> PromoGames)
        {
            if (PromoGames.Count == 0)
            {
                return PromoGame.GameType.Unknown;
            }
      
            // The first element compares against itself and always matches. Example: types A, A, A
            // return A, while A, B returns Unknown at the second element.
            PromoGame.GameType _type = PromoGames[0].Type;

            foreach (var _promo in PromoGames)
            {
                if (_type != _promo.Type)
                {
                    return PromoGame.GameType.Unknown;
                }
            }

            return _type;
        }

        public static ACCOUNT_PROMO_CREDIT_TYPE GetPriceUnits(this List<PromoGame> PromoGames)
        {
            if (PromoGames.Count == 0)
            {
                return ACCOUNT_PROMO_CREDIT_TYPE.UNKNOWN;
            }

            // Same agreement rule as GetGameType, applied to PriceUnits: mixed units or an empty
            // list give UNKNOWN.
            ACCOUNT_PROMO_CREDIT_TYPE _type = PromoGames[0].PriceUnits;

            foreach (var _promo in PromoGames)
            {
                if (_type != _promo.PriceUnits)
                {
                    return ACCOUNT_PROMO_CREDIT_TYPE.UNKNOWN;
                }
            }

            return _type;

        }

        /// <summary>
        /// Id, GiftId, PromotionId and GameUrl each return the first game's value, or 0 or an empty
        /// string for an empty list.
        /// </summary>
        public static Int64 Id(this List<PromoGame> Games)
        {
            foreach (var _game in Games)
            {
                return _game.Id;
            }

            return 0;
        }

        public static Int64 GiftId(this List<PromoGame> Games)
        {
            foreach (var _game in Games)
            {
                return _game.GiftId;
            }

            return 0;
        }

        public static Int64 PromotionId(this List<PromoGame> Games)
        {
            foreach (var _game in Games)
            {
                return _game.PromotionId;
            }

            return 0;
        }

        public static string GameUrl(this List<PromoGame> Games)
        {
            foreach (var _game in Games)
            {
                return _game.GameURL;
            }

            return string.Empty;
        }

        #endregion

        #region [list<TerminalDrawGamesEntity> extension methods]

        public static Boolean CheckOperationId(this List<TerminalDrawGamesEntity> Games)
        {
            foreach (var _game in Games)
            {
                // Only the first game is checked: true when the first OperationId of its recharges
                // is positive, false when that game has no recharges since OperationId then gives
                // 0; an empty game list returns true.
                return _game.Recharges.OperationId() > 0;
            }

            return true;
        }

        public static List<Int64> OperationsId(this List<TerminalDrawGamesEntity> Games)
        {
            var _lstOperationsId = new List<Int64>();
            foreach (var _game in Games)
            {
                // Concatenates the OperationId of every recharge of every game in order, keeping
                // duplicates. Example: games with recharges 5, 6 and 7 give 5, 6, 7.
                _lstOperationsId.AddRange( _game.Recharges.OperationsId());
            }

            return _lstOperationsId;
        }


        public static Int64 Id(this List<TerminalDrawGamesEntity> Games)
        {
            foreach (var _game in Games)
            {
                // GameId of the first game's first recharge; 0 when either list is empty.
                return _game.Recharges.GameId();
            }

            return 0;
        }

        public static Int64 PlaySessionId(this List<TerminalDrawGamesEntity> Games)
        {
            foreach (var _game in Games)
            {
                // Skips games whose PlaySessionId is zero or negative and returns the first
                // positive one; 0 if there is none.
                if (_game.PlaySessionId > 0)
                {
                    return _game.PlaySessionId;
                }
            }

            return 0;
        }

        public static PromoGame.GameType Type(this List<TerminalDrawGamesEntity> Games)
        {
            foreach (var _game in Games)
            {
                // GameType of the first game's first recharge; Unknown when the game list is
                // empty, and also through the recharge-level GameType when that game has no
                // recharges.
                return _game.Recharges.GameType();
            }

            return PromoGame.GameType.Unknown;
        }

        public static Decimal TotalBetAmount(this List<TerminalDrawGamesEntity> Games)
        {
            Decimal _total_bet;

            _total_bet = 0;

            foreach (var _game in Games)
            {
                _total_bet += _game.TotalBetAmount;
            }

            return _total_bet;
        }

        public static Int64 AutoCancelTimeOut(this List<TerminalDrawGamesEntity> Games)
        {
            if (Games.Count > 0)
            {
                // FirstScreenTimeOut of the first game only; AutoPlayTimeOut applies the same
                // first-element rule to SecondScreenTimeOut.
                return Games[0].FirstScreenTimeOut;
            }

            return 0;
        }

        public static Int64 AutoPlayTimeOut(this List<TerminalDrawGamesEntity> Games)
        {
            if (Games.Count > 0)
            {
                return Games[0].SecondScreenTimeOut;
            }

            return 0;
        }

        public static Decimal TotalPrize(this List<TerminalDrawGamesEntity> Games)
        {
            Decimal _total_prize;

            _total_prize = 0;

            foreach (var _game in Games)
            {
                // Each game adds the sum over its own recharges; BasePrize, NetPrize, PyramidPrize
                // and TotalPrizeBetCashIn below use the same two-level sum.
                _total_prize += _game.Recharges.TotalPrize();
            }

            return _total_prize;
        }

        public static Decimal BasePrize(this List<TerminalDrawGamesEntity> Games)
        {
            Decimal _total;

            _total = 0;

            foreach (var _game in Games)
            {
                _total += _game.Recharges.BasePrize();
            }

            return _total;
        }

        public static Decimal NetPrize(this List<TerminalDrawGamesEntity> Games)
        {
            Decimal _total;

            _total = 0;

            foreach (var _game in Games)
            {
                _total += _game.Recharges.NetPrize();
            }

            return _total;
        }

        public static Decimal PyramidPrize(this List<TerminalDrawGamesEntity> Games)
        {
            Decimal _total;

            _total = 0;

            foreach (var _game in Games)
            {
                _total += _game.Recharges.PyramidPrize();
            }

            return _total;
        }

        public static Decimal TotalPrizeBetCashIn(this List<TerminalDrawGamesEntity> Games)
        {
            Decimal _total;

            _total = 0;

            foreach (var _game in Games)
            {
                _total += _game.Recharges.TotalPrizeBetCashIn();
            }

            return _total;
        }

        public static Int32 TotalCountRecharges(this List<TerminalDrawGamesEntity> Games)
        {
            Int32 _count = 0;

            foreach (var _game in Games)
            {
                // Counts recharges across all games, e.g. games with 2 and 3 recharges give 5.
                _count += _game.Recharges.Count;
            }

            return _count;
        }

        #endregion

        #region [list<TerminalDrawRechargeEntity> extension methods]

        public static Decimal TotalPrize(this List<TerminalDrawRechargeEntity> Recharges)
        {
            Decimal _total_prize;

            _total_prize = 0;

            foreach (var _recharge in Recharges)
            {
                _total_prize += _recharge.TotalPrize;
            }

            return _total_prize;
        }

        public static Decimal BasePrize(this List<TerminalDrawRechargeEntity> Recharges)
        {
            Decimal _total;

            _total = 0;

            foreach (var _recharge in Recharges)
            {
                _total += _recharge.BasePrize;
            }

            return _total;
        }

        public static Decimal NetPrize(this List<TerminalDrawRechargeEntity> Recharges)
        {
            Decimal _total;

            _total = 0;

            foreach (var _recharge in Recharges)
            {
                _total += _recharge.NetPrize;
            }

            return _total;
        }

        public static Decimal PyramidPrize(this List<TerminalDrawRechargeEntity> Recharges)
        {
            Decimal _total;

            _total = 0;

            foreach (var _recharge in Recharges)
            {
                _total += _recharge.PyramidPrize;
            }

            return _total;
        }

        public static Decimal TotalPrizeBetCashIn(this List<TerminalDrawRechargeEntity> Recharges)
        {
            Decimal _total;

            _total = 0;

            foreach (var _recharge in Recharges)
            {
                // Each recharge passes its re-bet amount, the rest of its cash-in (total minus
                // re-bet), the current draw configuration read and cast to Int16 on every pass,
                // and its total cash-in; the returned price is scaled by 100 and cast to Int64,
                // which drops any fraction before it is added. Example: cash-in 50 with re-bet 20
                // passes 20 and 30; a returned 12.345 becomes 1234.5 and then 1234.
                _total += (Int64)((Decimal)CashDeskDrawBusinessLogic.GetParticipationPriceWithRangePrice(_recharge.AmountReBet, _recharge.AmountTotalCashIn - _recharge.AmountReBet, (Int16)CashDeskDraw.GetDrawConfiguration(), _recharge.AmountTotalCashIn) * 100);
            }

            return _total;
        }

        public static Int64 OperationId(this List<TerminalDrawRechargeEntity> Recharges)
        {
            foreach (var _recharge in Recharges)
            {
                return _recharge.OperationId;
            }

            return 0;
        }

        public static List<Int64> OperationsId(this List<TerminalDrawRechargeEntity> Recharges)
        {
            var _lstOperationsId = new List<Int64>();
            foreach (var _recharge in Recharges)
            {
                // One entry per recharge in list order, duplicates kept.
                _lstOperationsId.Add(_recharge.OperationId);
            }

            return _lstOperationsId;
        }

        public static Int64 GameId(this List<TerminalDrawRechargeEntity> Recharges)
        {
            foreach (var _recharge in Recharges)
            {
                return _recharge.GameId;
            }

            return 0;
        }

        public static PromoGame.GameType GameType(this List<TerminalDrawRechargeEntity> Recharges)
        {
            foreach (var _recharge in Recharges)
            {
                // The stored value of the first recharge is cast straight to PromoGame.GameType.
                return (PromoGame.GameType)_recharge.GameType;
            }

            return PromoGame.GameType.Unknown;
        }

        #endregion

        #region [list<TerminalDrawPrizePlanDetail> extension methods]

        public static Int64 PlaySessionId(this List<TerminalDrawPrizePlanDetail> Games)
        {
            foreach (var _game in Games)
            {
                if (_game.PlaySessionId > 0)
                {
                    return _game.PlaySessionId;
                }
            }

            return 0;
        }

        public static Decimal TotalBetAmount(this List<TerminalDrawPrizePlanDetail> Games)
        {
            Decimal _total_bet;

            _total_bet = 0;

            foreach (var _game in Games)
            {
                // A detail's bet is AmountRePlayedDraw plus AmountNrPlayedDraw plus
                // AmountPointsPlayedDraw; TotalWinAmount adds the matching Won fields the same
                // way.
                _total_bet += _game.AmountRePlayedDraw;
                _total_bet += _game.AmountNrPlayedDraw;
                _total_bet += _game.AmountPointsPlayedDraw;
            }

            return _total_bet;
        }

        public static Decimal TotalWinAmount(this List<TerminalDrawPrizePlanDetail> Games)
        {
            Decimal _total_bet;

            _total_bet = 0;

            foreach (var _game in Games)
            {
                _total_bet += _game.AmountRePlayedWon;
                _total_bet += _game.AmountNrPlayedWon;
                _total_bet += _game.AmountPointsPlayedWon;
            }

            return _total_bet;
        }

        public static Boolean IsWinner(this List<TerminalDrawPrizePlanDetail> Games)
        {
            foreach (var _game in Games)
            {
                // Every detail must be a winner: one non-winner returns false, and an empty list
                // returns true.
                if (!_game.IsWinner)
                {
                    return false;
                }
            }

            return true;
        }

        public static Int64 TimeOut(this List<TerminalDrawPrizePlanDetail> Games)
        {
            if (Games.Count > 0)
            {
                // TerminalGameTimeOut of the first detail, or 0 when there are none.
                return Games[0].TerminalGameTimeOut;
            }

            return 0;
        }

        #endregion
    }
}
