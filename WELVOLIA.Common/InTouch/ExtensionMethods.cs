/*
 * Extension methods that treat lists of loyalty icons, promo games, terminal-draw games, their
 * recharges and prize-plan details as single units. Most methods either sum one field over every
 * element, or read a value from the first element and fall back to zero, an empty string or
 * Unknown when the list is empty. Game-level aggregates over TerminalDrawGamesEntity lists call
 * the matching recharge-level overloads on each game's Recharges list, so their totals are summed
 * across two levels. GetIconByLevel is the only member that reaches outside the lists: it resolves
 * a tier level through the loyalty-program levels controller before looking up the icon by id.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using WELVOLIA.Common.TerminalDraw.Persistence;
using Bralavia.LoyaltyProgram.Application.Controllers.Interfaces;
using Bralavia.LoyaltyProgram.Application.Controllers;
using Bralavia.Logger;

namespace WELVOLIA.Common.InTouch
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Builds a new list from each item's Clone result, so the returned list does not share its
        /// container with the input; how deep each copy goes depends on PlayerLevelIcon.Clone.
        /// </summary>
        public static List<PlayerLevelIcon> Clone(this List<PlayerLevelIcon> PlayerLevelIcon)
        {
            List<PlayerLevelIcon> cloneList = new List<PlayerLevelIcon>();
            foreach (var item in PlayerLevelIcon)
            {
                cloneList.Add(item.Clone());
            }
            return cloneList;
        }

        /// <summary>
        /// Saves every icon in list order inside the caller's transaction and returns the same list
        /// instance, so calls can be chained; committing or rolling back is left to whoever owns
        /// SqlTrx.
        /// </summary>
        public static List<PlayerLevelIcon> Save(this List<PlayerLevelIcon> PlayerLevelIconList, SqlTransaction SqlTrx)
        {
            foreach (var item in PlayerLevelIconList)
            {
                item.Save(SqlTrx);
            }
            return PlayerLevelIconList;
        }

        public static PlayerLevelIcon GetIconByLevel(this List<PlayerLevelIcon> PlayerLevelIconList, int Level)
        {
            // Fetches the initial tier level list on every call and uses Level as a zero-based
            // index into it, so Level must lie within that list; the tier's Icon value is then
            // matched against the icons' Id, not their Index.
            IList<Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos.TierLevelDto> levelsExits = ((ILoyaltyProgramLevelsController)new LoyaltyProgramLevelsController(Log.GetLogger())).LoyaltyProgramLevelsBusinessLogic.GetInitialTierLevelList();
            return GetIconById(PlayerLevelIconList, levelsExits[Level].Icon);
        }

        /// <summary>
        /// Linear search that returns the first icon whose Index matches, or null when none does.
        /// </summary>
        public static PlayerLevelIcon GetIconByIndex(this List<PlayerLevelIcon> PlayerLevelIconList, int Index)
        {
            foreach (var item in PlayerLevelIconList)
            {
                if (item.Index == Index)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search that returns the first icon whose Id matches, or null when none does;
        /// GetIconByLevel relies on this.
        /// </summary>
        public static PlayerLevelIcon GetIconById(this List<PlayerLevelIcon> PlayerLevelIconList, int Id)
        {
            foreach (var item in PlayerLevelIconList)
            {
                if (item.Id == Id)
                {
                    return item;
                }
            }
            return null;
        }

        public static Currency NetPrize(this List<PromoGame> PromoGames)
        {
            // Starts at zero and accumulates through decimal, casting back to Currency after each
            // addition; an empty list yields zero.
            Currency _net_prize = (Currency)0m;
            foreach (var item in PromoGames)
            {
                _net_prize = (Currency)((decimal)_net_prize + (decimal)item.NetPrize);
            }
            return _net_prize;
        }

        public static Currency TotalPrice(this List<PromoGame> PromoGames)
        {
            Currency _total_price = (Currency)0m;
            foreach (var item in PromoGames)
            {
                _total_price = (Currency)((decimal)_total_price + item.Price);
            }
            return _total_price;
        }

        public static Currency TotalBasePrize(this List<PromoGame> PromoGames)
        {
            Currency _total_base_prize = (Currency)0m;
            foreach (var item in PromoGames)
            {
                _total_base_prize = (Currency)((decimal)_total_base_prize + (decimal)item.BasePrize);
            }
            return _total_base_prize;
        }

        /// <summary>
        /// The loop exits on its first iteration, so the result is the first game's ShowBuyDialog
        /// flag and the other games are ignored; an empty list yields false.
        /// </summary>
        public static bool ShowBuyDialog(this List<PromoGame> PromoGames)
        {
            foreach (var item in PromoGames)
            {
                return item.ShowBuyDialog;
            }
            return false;
        }

        public static ACCOUNT_PROMO_CREDIT_TYPE ReturnPriceCreditType(this List<PromoGame> PromoGames)
        {
            // Takes the first game's ReturnPriceUnits without checking the others, unlike
            // GetPriceUnits below; an empty list gives Unknown.
            return (PromoGames.Count <= 0)
                   ? ACCOUNT_PROMO_CREDIT_TYPE.Unknown
                   : PromoGames[0].ReturnPriceUnits;
        }

        public static PromoGame.GameType GetGameType(this List<PromoGame> PromoGames)
        {
            if (PromoGames.Count == 0)
            {
                return PromoGame.GameType.Unknown;
            }

            // The first game's type is the reference, and any game with a different type turns the
            // result into Unknown; for example, types A, A, B give Unknown, while A, A give A.
            PromoGame.GameType _game_type = PromoGames[0].Type;
            foreach (var item in PromoGames)
            {
                if (_game_type != item.Type)
                {
                    return PromoGame.GameType.Unknown;
                }
            }
            return _game_type;
        }

        public static ACCOUNT_PROMO_CREDIT_TYPE GetPriceUnits(this List<PromoGame> PromoGames)
        {
            if (PromoGames.Count == 0)
            {
                return ACCOUNT_PROMO_CREDIT_TYPE.Unknown;
            }

            ACCOUNT_PROMO_CREDIT_TYPE _units;

            // Same uniformity rule as GetGameType: the common PriceUnits if all games agree,
            // otherwise Unknown.
            _units = PromoGames[0].PriceUnits;
            foreach (var item in PromoGames)
            {
                if (_units != item.PriceUnits)
                {
                    return ACCOUNT_PROMO_CREDIT_TYPE.Unknown;
                }
            }
            return _units;
        }

        /// <summary>
        /// Id, GiftId, PromotionId and GameUrl each read only the first game and return 0 or an
        /// empty string when the list is empty.
        /// </summary>
        public static long Id(this List<PromoGame> Games)
        {
            foreach (var gam in Games)
            {
                return gam.Id;
            }
            return 0;
        }

        public static long GiftId(this List<PromoGame> Games)
        {
            foreach (var gam in Games)
            {
                return gam.GiftId;
            }
            return 0;
        }

        public static long PromotionId(this List<PromoGame> Games)
        {
            foreach (var gam in Games)
            {
                return gam.PromotionId;
            }
            return 0;
        }

        public static string GameUrl(this List<PromoGame> Games)
        {
            foreach (var gam in Games)
            {
                return gam.GameURL;
            }
            return string.Empty;
        }

        public static bool CheckOperationId(this List<TerminalDrawGamesEntity> Games)
        {
            // Looks only at the first game: the result is true when that game's first recharge has
            // an OperationId above zero, so a first game with no recharges gives false, while an
            // empty game list gives true.
            foreach (var gam in Games)
            {
                return OperationId(gam.Recharges) > 0;
            }
            return true;
        }

        /// <summary>
        /// Flattens the OperationId of every recharge of every game, in game order and then
        /// recharge order, keeping duplicates and zero ids.
        /// </summary>
        public static List<long> OperationsId(this List<TerminalDrawGamesEntity> Games)
        {
            List<long> _operations = new List<long>();
            foreach (var gam in Games)
            {
                _operations.AddRange(OperationsId(gam.Recharges));
            }
            return _operations;
        }

        public static long Id(this List<TerminalDrawGamesEntity> Games)
        {
            // The game id comes from the first recharge of the first game, falling back to 0; Type
            // below follows the same path and falls back to Unknown.
            foreach (var gam in Games)
            {
                return GameId(gam.Recharges);
            }
            return 0;
        }

        public static PromoGame.GameType Type(this List<TerminalDrawGamesEntity> Games)
        {
            foreach (var gam in Games)
            {
                return GameType(gam.Recharges);
            }
            return PromoGame.GameType.Unknown;
        }

        public static long PlaySessionId(this List<TerminalDrawGamesEntity> Games)
        {
            foreach (var item in Games)
            {
                // Skips games whose PlaySessionId is zero or negative and returns the first
                // positive one, or 0 if there is none.
                if (item.PlaySessionId > 0 )
                {
                    return item.PlaySessionId;
                }
            }
            return 0;
        }

        public static decimal TotalBetAmount(this List<TerminalDrawGamesEntity> Games)
        {
            decimal _total;

            _total = 0;
            foreach (var item in Games)
            {
                _total += item.TotalBetAmount;  
            }
            return _total;
        }

        public static long AutoCancelTimeOut(this List<TerminalDrawGamesEntity> Games)
        {
            if (Games.Count <= 0)
            {
                return 0;
            }
            // The auto-cancel timeout is the first game's FirstScreenTimeOut, and AutoPlayTimeOut
            // below uses its SecondScreenTimeOut; the values of later games are ignored.
            return Games[0].FirstScreenTimeOut;
        }

        public static long AutoPlayTimeOut(this List<TerminalDrawGamesEntity> Games)
        {
            if (Games.Count <= 0)
            {
                return 0;
            }
            return Games[0].SecondScreenTimeOut;
        }

        public static decimal TotalPrize(this List<TerminalDrawGamesEntity> Games)
        {
            decimal _total;

            _total = 0;
            foreach (var item in Games)
            {
                // Sums each game's recharge-level TotalPrize; BasePrize, NetPrize, PyramidPrize
                // and TotalPrizeBetCashIn below follow the same two-level pattern.
                _total += TotalPrize(item.Recharges);
            }
            return _total;
        }

        public static decimal BasePrize(this List<TerminalDrawGamesEntity> Games)
        {
            decimal _base_prize;

            _base_prize = 0;
            foreach (var item in Games)
            {
                _base_prize += BasePrize(item.Recharges);
            }
            return _base_prize;
        }

        public static decimal NetPrize(this List<TerminalDrawGamesEntity> Games)
        {
            decimal _net_prize;

            _net_prize = 0;
            foreach (var item in Games)
            {
                _net_prize += NetPrize(item.Recharges);
            }
            return _net_prize;
        }

        public static decimal PyramidPrize(this List<TerminalDrawGamesEntity> Games)
        {
            decimal _pyramid_prize;

            _pyramid_prize = 0;
            foreach (var item in Games)
            {
                _pyramid_prize += PyramidPrize(item.Recharges);
            }
            return _pyramid_prize;
        }

        public static decimal TotalPrizeBetCashIn(this List<TerminalDrawGamesEntity> Games)
        {
            decimal _resultado;

            _resultado = 0;
            foreach (var item in Games)
            {
                _resultado += TotalPrizeBetCashIn(item.Recharges);
            }
            return _resultado;
        }

        public static int TotalCountRecharges(this List<TerminalDrawGamesEntity> Games)
        {
            int _item_count = 0;
            foreach (var item in Games)
            {
                // Counts recharges across all games; a game with an empty Recharges list adds
                // nothing.
                _item_count += item.Recharges.Count;
            }
            return _item_count;
        }

        public static decimal TotalPrize(this List<TerminalDrawRechargeEntity> Recharges)
        {
            decimal _total;

            _total = 0;
            foreach (var item in Recharges)
            {
                _total += item.TotalPrize;
            }
            return _total;
        }

        public static decimal BasePrize(this List<TerminalDrawRechargeEntity> Recharges)
        {
            decimal _base_prize;

            _base_prize = 0;
            foreach (var item in Recharges)
            {
                _base_prize += item.BasePrize;
            }
            return _base_prize;
        }

        public static decimal NetPrize(this List<TerminalDrawRechargeEntity> Recharges)
        {
            decimal _net_prize;

            _net_prize = 0;
            foreach (var item in Recharges)
            {
                _net_prize += item.NetPrize;
            }
            return _net_prize;
        }

        public static decimal PyramidPrize(this List<TerminalDrawRechargeEntity> Recharges)
        {
            decimal _pyramid_prize;

            _pyramid_prize = 0;
            foreach (var item in Recharges)
            {
                _pyramid_prize += item.PyramidPrize;
            }
            return _pyramid_prize;
        }

        public static decimal TotalPrizeBetCashIn(this List<TerminalDrawRechargeEntity> Recharges)
        {
            decimal _resultado;

            _resultado = 0;
            foreach (var item in Recharges)
            {
                // For each recharge, the re-bet amount and the rest of the cash-in
                // (AmountTotalCashIn minus AmountReBet) are priced with the current draw
                // configuration, and the result is multiplied by 100 before summing; for example,
                // a cash-in of 50 with a re-bet of 20 passes 20 and 30.
                _resultado += CashDeskDrawBusinessLogic.GetParticipationPriceWithRangePrice(item.AmountReBet, (item.AmountTotalCashIn - item.AmountReBet), (short)CashDeskDraw.GetDrawConfiguration(), item.AmountTotalCashIn) * 100;
            }
            return _resultado;
        }

        public static long OperationId(this List<TerminalDrawRechargeEntity> Recharges)
        {
            foreach (var item in Recharges)
            {
                // Returns the first recharge's OperationId, or 0 when the list is empty;
                // CheckOperationId turns that 0 into false.
                return item.OperationId;
            }
            return 0;
        }

        public static List<long> OperationsId(this List<TerminalDrawRechargeEntity> Recharges)
        {
            List <long> _operations = new List<long>();
            foreach (var item in Recharges)
            {
                _operations.Add(item.OperationId);
            }
            return _operations;
        }

        public static long GameId(this List<TerminalDrawRechargeEntity> Recharges)
        {
            foreach (var item in Recharges)
            {
                return item.GameId;
            }
            return 0;
        }

        public static PromoGame.GameType GameType(this List<TerminalDrawRechargeEntity> Recharges)
        {
            foreach (var item in Recharges)
            {
                // The stored GameType number is cast straight to the enum with no range check.
                return (PromoGame.GameType)item.GameType;
            }
            return PromoGame.GameType.Unknown;
        }

        public static long PlaySessionId(this List<TerminalDrawPrizePlanDetail> Games)
        {
            foreach (var item in Games)
            {
                if (item.PlaySessionId > 0)
                {
                    return item.PlaySessionId;
                }
            }
            return 0;
        }

        public static decimal TotalBetAmount(this List<TerminalDrawPrizePlanDetail> Games)
        {
            decimal _total;

            _total = 0;
            foreach (var item in Games)
            {
                // Adds AmountRePlayedDraw, AmountNrPlayedDraw and AmountPointsPlayedDraw, with
                // points converted to decimal at face value; for example, 10, 5 and 3 points give
                // 18.
                _total += item.AmountRePlayedDraw;
                _total += item.AmountNrPlayedDraw;
                _total += (decimal)item.AmountPointsPlayedDraw;
            }
            return _total;
        }

        public static decimal TotalWinAmount(this List<TerminalDrawPrizePlanDetail> Games)
        {
            decimal _total;

            _total = 0;
            foreach (var item in Games)
            {
                // Same sum as TotalBetAmount, but over the three won amounts.
                _total += item.AmountRePlayedWon;
                _total += item.AmountNrPlayedWon;
                _total += (decimal)item.AmountPointsPlayedWon;
            }
            return _total;
        }

        public static bool IsWinner(this List<TerminalDrawPrizePlanDetail> Games)
        {
            foreach (var item in Games)
            {
                // True only when every detail is a winner: a single non-winner gives false, and an
                // empty list gives true.
                if(!item.IsWinner)
                {
                    return false;
                }
            }
            return true;
        }

        public static long TimeOut(this List<TerminalDrawPrizePlanDetail> Games)
        {
            // The timeout is the first detail's TerminalGameTimeOut, or 0 for an empty list.
            if (Games.Count <= 0)
            {
                return 0;
            }
            return Games[0].TerminalGameTimeOut;
        }
    }
}
