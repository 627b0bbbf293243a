/*
 * Decides whether a loyalty tier change should block or unblock an account, and carries that out.
 * The method reads every tier level from the loyalty program controller and looks up the
 * upgrade/downgrade setting of the old and new levels. It acts only when the old level is marked
 * for upgrade or the new level for downgrade. The direction of the level change picks the block
 * source and the reason text. The change is applied inside the caller's transaction under the
 * system TITO cashier session, or under a blank session when none is returned.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common.TITO;
using Bralavia.Logger;
using Bralavia.Enums;
using Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos;
using Bralavia.LoyaltyProgram.Application.Controllers;
using Bralavia.LoyaltyProgram.Application.Controllers.Interfaces;

namespace WELVOLIA.Common
{
    public class CommonStepJobs
    {

        /// <summary>
        /// Blocks or unlocks an account when it has been upgraded or downgraded depending on the configuration of the new level
        /// </summary>
        public static Boolean BlockAccountOnUpgradeDowngrade(int OldLevel, int NewLevel, Int64 AccountID, SqlTransaction SqlTrx)
        {
            UpgradeDowngradeAction _old_level_upgrade_downgrade_action;
            UpgradeDowngradeAction _new_level_upgrade_downgrade_action;
            CardData _card_data = null;
            CashierSessionInfo _dummy_cashier_info = null;
            String _reason;
            AccountBlockUnblockSource _source_for_block;
            IList<TierLevelDto> _initial_tier_level_list;
            IList<TierLevelDto> _tiers;
            TierLevelDto _tier_level;
            ILoyaltyProgramLevelsController _levels_controller;

            // Equal levels are not a tier change, so the method succeeds without reading any
            // tiers.
            if (OldLevel == NewLevel)
            {
                return true;
            }

            _levels_controller = new LoyaltyProgramLevelsController(Log.GetLogger());
            try
            {


                _initial_tier_level_list = _levels_controller.LoyaltyProgramLevelsBusinessLogic.GetInitialTierLevelList();
                // The tier list is built from the initial tier list returned just above.
                _tiers = _levels_controller.LoyaltyProgramLevelsBusinessLogic.GetLevelsList(true, _initial_tier_level_list);

                _old_level_upgrade_downgrade_action = UpgradeDowngradeAction.NONE;
                _tier_level = null;
                foreach (TierLevelDto _tdlvl in _tiers)
                {
                    if (_tdlvl.Id == OldLevel)
                    {
                        _tier_level = _tdlvl;
                        break;
                    }
                }
                // A level id that is absent from the list leaves NONE, which never triggers an
                // action.
                if (_tier_level != null)
                {
                    _old_level_upgrade_downgrade_action = (UpgradeDowngradeAction)_tier_level.UpgradeDowngradeAction;
                }

                _new_level_upgrade_downgrade_action = UpgradeDowngradeAction.NONE;
                _tier_level = null;
                foreach (TierLevelDto _tdlvl in _tiers)
                {
                    if (_tdlvl.Id == NewLevel)
                    {
                        _tier_level = _tdlvl;
                        break;
                    }
                }
                if (_tier_level != null)
                {
                    _new_level_upgrade_downgrade_action = (UpgradeDowngradeAction)_tier_level.UpgradeDowngradeAction;
                }

                // An UNKNOWN setting is treated as UPGRADE for the old level and as DOWNGRADE for
                // the new level, so either one alone is enough to continue.
                if (_old_level_upgrade_downgrade_action == UpgradeDowngradeAction.UNKNOWN)
                {
                    _old_level_upgrade_downgrade_action = UpgradeDowngradeAction.UPGRADE;
                }

                if (_new_level_upgrade_downgrade_action == UpgradeDowngradeAction.UNKNOWN)
                {
                    _new_level_upgrade_downgrade_action = UpgradeDowngradeAction.DOWNGRADE;
                }

                // The method proceeds when the old level's setting is UPGRADE or the new level's
                // setting is DOWNGRADE. For example, old NONE and new NONE return true with no
                // change, while old UPGRADE and new NONE go on to the block step.
                if (_old_level_upgrade_downgrade_action != UpgradeDowngradeAction.UPGRADE
                        && _new_level_upgrade_downgrade_action != UpgradeDowngradeAction.DOWNGRADE)
                {
                    return true;
                }

                _card_data = new CardData();
                CardData.DB_CardGetAllData(AccountID, _card_data);

                // The direction comes from the numeric level ids, not from the tier settings. For
                // example, going from 2 to 3 uses LevelUpgrade even if only level 3 is marked
                // DOWNGRADE.
                if (NewLevel > OldLevel)
                {
                    _source_for_block = AccountBlockUnblockSource.LevelUpgrade;
                    _reason = Resource.String("STR_UC_CARD_BLOCK_DESCRIPTION_HOLDER_LEVEL_UPGRADE");
                }
                else
                {
                    _source_for_block = AccountBlockUnblockSource.LevelDowngrade;
                    _reason = Resource.String("STR_UC_CARD_BLOCK_DESCRIPTION_HOLDER_LEVEL_DOWNGRADE");
                }

                // When no system TITO session is found, a blank session with zero ids and empty
                // names stands in.
                _dummy_cashier_info = WELVOLIA.Common.Cashier.GetSystemCashierSessionInfo(Bralavia.Enums.GU_USER_TYPE.SYS_TITO);

                if (_dummy_cashier_info == null)
                {
                    _dummy_cashier_info = new CashierSessionInfo();
                    _dummy_cashier_info.AuthorizedByUserName = "";
                    _dummy_cashier_info.TerminalId = 0;
                    _dummy_cashier_info.TerminalName = "";
                    _dummy_cashier_info.CashierSessionId = 0;
                }

                if (new AccountBlockUnblock(_card_data, _source_for_block, _reason, false).ProceedToBlockUnblockAccount(_dummy_cashier_info, SqlTrx))
                {
                    return true;
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
            // This is reached when the block/unblock call returns false or when anything above
            // throws.
            return false;
        } // BlockAccountOnUpgradeDowngrade
    }
}
