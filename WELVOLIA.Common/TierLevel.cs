/*
 * Holds one player-tracking tier's settings, read from and written to general parameters in the
 * "PlayerTracking" group under subject keys of the form "LevelNN.Field", where NN is the id padded
 * to two digits. The id-taking constructors fill every property through TierLevelInit. SaveLevel
 * writes the values of the level it is given under this instance's id, all in one database
 * transaction, and updates the in-memory parameter dictionary only after that transaction commits.
 * Clone returns a copy of all ten properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Bralavia.Database;
using Bralavia.CommonExtended;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
    public class TierLevel : ITierLevel
    {
        #region Public Properties

        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// White means "no colour": SaveLevel stores White as an empty string, and TierLevelInit
        /// turns a stored value shorter than two characters back into White.
        /// </summary>
        public Color Color { get; set; }
        public int UpgradeDowngradeAction { get; set; }
        public int DaysOnLevel { get; set; }
        /// <summary>
        /// SaveLevel stores zero or a negative value as an empty string rather than as a number.
        /// </summary>
        public int MaxDaysNoActivity { get; set; }
        public int PointsToEnter { get; set; }
        public int PointsToKeep { get; set; }
        public int Icon { get; set; }
        public Decimal FunPlaysLimit { get; set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Sets every property to zero, an empty name or White without reading any parameter;
        /// Clone_Internal builds its copy on this constructor.
        /// </summary>
        public TierLevel()
        {
            this.Id = 0;
            this.Name = string.Empty;
            this.Color = Color.White;
            this.UpgradeDowngradeAction = 0;
            this.DaysOnLevel = 0;
            this.MaxDaysNoActivity = 0;
            this.PointsToEnter = 0;
            this.PointsToKeep = 0;
            this.Icon = 0;
            this.FunPlaysLimit = Decimal.Zero;
        }

        /// <summary>
        /// Loads the level's settings with no fallback name, so a level 0 with no stored name keeps
        /// whatever the parameter lookup returns.
        /// </summary>
        public TierLevel(Int32 ID)
        {
            TierLevelInit(ID, String.Empty);
        }

        /// <summary>
        /// DefaultNameForAnonymous is used only for level 0, and only when the stored name is null
        /// or empty.
        /// </summary>
        public TierLevel(Int32 ID, String DefaultNameForAnonymous)
        {
            TierLevelInit(ID, DefaultNameForAnonymous);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Save level
        /// </summary>
        public Boolean SaveLevel(ITierLevel TierLevel)
        {
            String _level_number;
            String _color;

            List<String[]> _general_params;
            List<String[]> _general_params_player_tracking;

            _color = String.Empty;
            _general_params = new List<String[]>();
            _general_params_player_tracking = new List<String[]>();

            try
            {
                // Every write below shares this transaction, so returning false before Commit
                // leaves the whole save uncommitted.
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    // The key prefix comes from this instance's Id, not from the Id of the level
                    // passed in. For example, Id 3 formats as "03", giving "Level03.Name"; an id
                    // of 100 or more keeps all its digits.
                    _level_number = this.Id.ToString("00");

                    if (TierLevel.Color != Color.White)
                    {
                        _color = System.Drawing.ColorTranslator.ToHtml(TierLevel.Color);
                    }

                    // Level 0 uses a lowercase ".name" key, the same key TierLevelInit reads for
                    // that level.
                    if (this.Id == 0)
                    {
                        _general_params.Add(GeneralParam.AddToList("PlayerTracking", "Level" + _level_number + ".name", TierLevel.Name));
                    }
                    else
                    {
                        _general_params.Add(GeneralParam.AddToList("PlayerTracking", "Level" + _level_number + ".Name", TierLevel.Name));
                    }

                    _general_params.Add(GeneralParam.AddToList("PlayerTracking", "Level" + _level_number + ".UpgradeDowngradeAction", TierLevel.UpgradeDowngradeAction.ToString()));
                    _general_params.Add(GeneralParam.AddToList("PlayerTracking", "Level" + _level_number + ".DaysOnLevel", TierLevel.DaysOnLevel.ToString()));

                    if (TierLevel.MaxDaysNoActivity > 0)
                    {
                        _general_params.Add(GeneralParam.AddToList("PlayerTracking", "Level" + _level_number + ".MaxDaysNoActivity", TierLevel.MaxDaysNoActivity.ToString()));
                    }
                    else
                    {
                        _general_params.Add(GeneralParam.AddToList("PlayerTracking", "Level" + _level_number + ".MaxDaysNoActivity", String.Empty));
                    }

                    _general_params.Add(GeneralParam.AddToList("PlayerTracking", "Level" + _level_number + ".PointsToEnter", TierLevel.PointsToEnter.ToString()));
                    _general_params.Add(GeneralParam.AddToList("PlayerTracking", "Level" + _level_number + ".PointsToKeep", TierLevel.PointsToKeep.ToString()));
                    _general_params.Add(GeneralParam.AddToList("PlayerTracking", "Level" + _level_number + ".FunPlaysLimit", TierLevel.FunPlaysLimit.ToString()));

                    // The first write that fails returns false at once and skips the remaining
                    // writes and the commit.
                    foreach (String[] _item in _general_params)
                    {
                        if (!Bralavia.CommonExtended.GeneralParamService.GenerateGeneralParam(_item[(Int32)GeneralParam.COLUMN_NAME.GROUP_KEY],
                                                                  _item[(Int32)GeneralParam.COLUMN_NAME.SUBJECT_KEY],
                                                                  _item[(Int32)GeneralParam.COLUMN_NAME.VALUE], _db_trx.SqlTransaction, ParametersTypeForSite.Local))
                        {
                            return false;
                        }
                    }

                    // Icon and colour go through a second list so they can be written with the
                    // Multisite scope, while the settings above use the Local scope.
                    _general_params_player_tracking.Add(GeneralParam.AddToList("PlayerTracking", "Level" + _level_number + ".TierIcon", TierLevel.Icon.ToString()));
                    _general_params_player_tracking.Add(GeneralParam.AddToList("PlayerTracking", "Level" + _level_number + ".TierColor", _color));

                    foreach (String[] _item in _general_params_player_tracking)
                    {
                        if (!Bralavia.CommonExtended.GeneralParamService.GenerateGeneralParam(_item[(Int32)GeneralParam.COLUMN_NAME.GROUP_KEY],
                                                                  _item[(Int32)GeneralParam.COLUMN_NAME.SUBJECT_KEY],
                                                                  _item[(Int32)GeneralParam.COLUMN_NAME.VALUE], _db_trx.SqlTransaction, ParametersTypeForSite.Multisite))
                        {
                            return false;
                        }
                    }

                    // The cached dictionary is updated only after a successful commit, using keys
                    // such as "PlayerTracking.Level03.Name", so the cache is never changed when
                    // the save fails.
                    if (_db_trx.Commit())
                    {
                        foreach (string[] _item in _general_params)
                        {
                            GeneralParamService.UpdateParameterInDictionary(_item[(Int32)GeneralParam.COLUMN_NAME.GROUP_KEY] + "." + _item[(Int32)GeneralParam.COLUMN_NAME.SUBJECT_KEY], _item[(Int32)GeneralParam.COLUMN_NAME.VALUE]);
                        }

                        foreach (string[] _item in _general_params_player_tracking)
                        {
                            GeneralParamService.UpdateParameterInDictionary(_item[(Int32)GeneralParam.COLUMN_NAME.GROUP_KEY] + "." + _item[(Int32)GeneralParam.COLUMN_NAME.SUBJECT_KEY], _item[(Int32)GeneralParam.COLUMN_NAME.VALUE]);
                        }
                    }
                    else
                    {
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception _ex)
            {
                // Any exception is logged and not rethrown; the method then returns false.
                Log.Exception(_ex);
            }

            return false;
        } // SaveLevel

        /// <summary>
        /// Clone and the internal Clone_Internal return the same copy.
        /// </summary>
        public ITierLevel Clone()
        {
            return this.Clone_Internal();
        }

        #endregion

        #region Private Methods

        private void TierLevelInit(Int32 ID, String DefaultNameForAnonymous)
        {
            String _level_number;

            try
            {
                // Pads to at least two digits, such as 7 giving "07", so the keys read here line
                // up with the keys SaveLevel writes.
                _level_number = ID.ToString("00");

                Id = ID;

                if (Id == 0)
                {
                    // Level 0 reads its name from the lowercase ".name" key, with no extra
                    // argument to GetString.
                    this.Name = GeneralParam.GetString("PlayerTracking", "Level" + _level_number + ".name");

                    if (string.IsNullOrEmpty(this.Name) && !string.IsNullOrEmpty(DefaultNameForAnonymous))
                    {
                        this.Name = DefaultNameForAnonymous;
                    }
                }
                else
                {
                    // Other levels read ".Name" and pass the padded level number, such as "05", as
                    // a third argument to GetString.
                    Name = GeneralParam.GetString("PlayerTracking", "Level" + _level_number + ".Name", _level_number.ToString());
                }

                String _color = GeneralParam.GetString("PlayerTracking", "Level" + _level_number + ".TierColor");
                // A value shorter than two characters, such as an empty string, gives White.
                // Longer text, such as "#FF0000", is parsed by ColorTranslator.FromHtml.
                if (_color.Length > 1)
                {
                    Color = System.Drawing.ColorTranslator.FromHtml(_color);
                }
                else
                {
                    Color = Color.White;
                }

                // Each remaining setting is read with the same "LevelNN." prefix and the same
                // suffixes that SaveLevel writes.
                this.UpgradeDowngradeAction = GeneralParam.GetInt32("PlayerTracking", "Level" + _level_number + ".UpgradeDowngradeAction");
                this.DaysOnLevel = GeneralParam.GetInt32("PlayerTracking", "Level" + _level_number + ".DaysOnLevel");
                this.MaxDaysNoActivity = GeneralParam.GetInt32("PlayerTracking", "Level" + _level_number + ".MaxDaysNoActivity");
                this.PointsToEnter = GeneralParam.GetInt32("PlayerTracking", "Level" + _level_number + ".PointsToEnter");
                this.PointsToKeep = GeneralParam.GetInt32("PlayerTracking", "Level" + _level_number + ".PointsToKeep");
                this.Icon = GeneralParam.GetInt32("PlayerTracking", "Level" + _level_number + ".TierIcon");
                this.FunPlaysLimit = GeneralParam.GetDecimal("PlayerTracking", "Level" + _level_number + ".FunPlaysLimit");
            }
            catch (Exception _ex)
            {
                // Errors are logged and swallowed, so a partly loaded object can result:
                // properties set before the failure keep their values, and the rest keep their
                // type defaults.
                Log.Exception(_ex);
            }
        } // TierLevelInit

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns>Clone of this instance</returns>
        internal ITierLevel Clone_Internal()
        {
            // Color and the numbers are value types and are copied, and the name is an immutable
            // string, so later changes to the copy's properties do not affect this instance.
            return new TierLevel
            {
                Id = this.Id,
                Name = this.Name,
                Color = this.Color,
                UpgradeDowngradeAction = this.UpgradeDowngradeAction,
                DaysOnLevel = this.DaysOnLevel,
                MaxDaysNoActivity = this.MaxDaysNoActivity,
                PointsToEnter = this.PointsToEnter,
                PointsToKeep = this.PointsToKeep,
                Icon = this.Icon,
                FunPlaysLimit = this.FunPlaysLimit
            };
        }

        #endregion Private Methods
    }
}
