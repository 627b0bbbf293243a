//------------------------------------------------------------------------------
//   DESCRIPTION: Class to manage the Machine Weight definition.
//------------------------------------------------------------------------------
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Constants.Legacy.Draws;

namespace WELVOLIA.Common
{
    /// <summary>
    /// Works out, once at construction, the weight of one terminal inside one weights set and
    /// exposes it through Weight. Rows in MACHINE_WEIGHTS_MACHINES are told apart by the id in
    /// MWM_TERMINAL_ID plus the shape of MWM_PATH_ID: its first character and its number of '|'
    /// separators. Terminal-level rows are tried first. If none exist, the lookup cascades through
    /// provider, bank, area, zone and group rows, and then falls back to the default row.
    /// </summary>
    public class MachineWeight
    {
        #region Attributes

        // Machines Types ordered by cascade definition.
        private enum TREE_NODE_TYPE
        {
            /// <summary>
            /// The three *_TERMINAL members are for rows keyed by the terminal id itself. The other
            /// members are for rows keyed by an attribute of the terminal. The numeric values are
            /// only used as dictionary keys and are never sent to the database.
            /// </summary>
            PROVIDER_TERMINAL = 1,
            BANK_TERMINAL = 2,
            GROUP_TERMINAL = 3,
            PROVIDER = 4,
            BANK = 5,
            AREA = 6,
            ZONE = 7,
            GROUP = 8,
            DEFAULT = 9
        }

        /// <summary>
        /// Describes the MWM_PATH_ID shape that marks a row as belonging to one tree level. It
        /// holds the element whose integer value, written as decimal text, must be the path's first
        /// character, and the exact number of '|' characters the path must contain.
        /// </summary>
        private class PathIdConfiguration
        {
            public GROUP_NODE_ELEMENT? StartWhit;
            public int SeparatorCount;
        }

        /// <summary>
        /// Column ordinal of MWM_WEIGHT, the only column selected by every weight query.
        /// </summary>
        private const Int32 DB_WEIGHT = 0;
        /// <summary>
        /// Column ordinal of the single aggregate column returned by the count query.
        /// </summary>
        private const Int32 DB_DEFINED_TERMINAL_WEIGHT_COUNT = 0;
        /// <summary>
        /// Set only by GetMachineWeight during construction. Zero means no level produced a
        /// non-zero weight, or every lookup failed and was logged.
        /// </summary>
        private decimal m_weight;
        /// <summary>
        /// Filled for all nine tree levels before any query runs. Every lookup reads its separator
        /// count and start element from here, so a missing key would throw inside that lookup's try
        /// block and be logged.
        /// </summary>
        Dictionary<TREE_NODE_TYPE, PathIdConfiguration> m_path_id_onfigurations;
        #endregion

        #region Properties

        public long TerminalId { get; set; }
        public long WeightsId { get; set; }
        /// <summary>
        /// Returns the value resolved in the constructor and is never refreshed. Use a new instance
        /// for another terminal or weights set.
        /// </summary>
        public Decimal Weight
        {
            get
            {
                return m_weight;
            }
        }

        #endregion Properties

        #region Constructor/Destructor

        /// <summary>
        /// Both ids are assigned before the path table is built and the lookups run, because every
        /// query reads them. All the lookups for one instance share a single DB_TRX, which is
        /// disposed when the using block ends.
        /// </summary>
        public MachineWeight(Int64 terminalId, Int64 weightsId)
        {
            TerminalId = terminalId;
            WeightsId = weightsId;

            // Must run before GetMachineWeight, since each query indexes m_path_id_onfigurations.
            ConfigurePathIdConfigurations();

            using (DB_TRX _db_trx = new DB_TRX())
            {
                // Every DB_ method builds its SqlCommand on this transaction's connection and
                // enlists it in the same transaction.
                GetMachineWeight(_db_trx.SqlTransaction);
            }
        }

        /// <summary>
        /// Encodes the path shapes as a tree. Area-rooted paths gain one separator per level down:
        /// zone 0, area 1, bank 2, bank terminal 3. Provider-rooted paths have 0 separators for a
        /// provider and 1 for a provider terminal. Group-rooted paths have 0 for a group and 1 for
        /// a group terminal. Levels with equal separator counts, such as provider terminal and
        /// area, are told apart only by the start element.
        /// </summary>
        private void ConfigurePathIdConfigurations()
        {
            m_path_id_onfigurations = new Dictionary<TREE_NODE_TYPE, PathIdConfiguration>();

            m_path_id_onfigurations.Add(TREE_NODE_TYPE.PROVIDER_TERMINAL, new PathIdConfiguration
            {
                StartWhit = GROUP_NODE_ELEMENT.PROVIDER,
                SeparatorCount = 1
            });
            // A terminal under a bank sits three levels below the area root (area, zone, bank,
            // terminal ordering of the path), hence three separators rather than one.
            m_path_id_onfigurations.Add(TREE_NODE_TYPE.BANK_TERMINAL, new PathIdConfiguration
            {
                StartWhit = GROUP_NODE_ELEMENT.AREA,
                SeparatorCount = 3
            });
            m_path_id_onfigurations.Add(TREE_NODE_TYPE.GROUP_TERMINAL, new PathIdConfiguration
            {
                StartWhit = GROUP_NODE_ELEMENT.GROUP,
                SeparatorCount = 1
            });
            m_path_id_onfigurations.Add(TREE_NODE_TYPE.PROVIDER, new PathIdConfiguration
            {
                StartWhit = GROUP_NODE_ELEMENT.PROVIDER,
                SeparatorCount = 0
            });
            m_path_id_onfigurations.Add(TREE_NODE_TYPE.BANK, new PathIdConfiguration
            {
                StartWhit = GROUP_NODE_ELEMENT.AREA,
                SeparatorCount = 2
            });
            m_path_id_onfigurations.Add(TREE_NODE_TYPE.AREA, new PathIdConfiguration
            {
                StartWhit = GROUP_NODE_ELEMENT.AREA,
                SeparatorCount = 1
            });
            m_path_id_onfigurations.Add(TREE_NODE_TYPE.ZONE, new PathIdConfiguration
            {
                StartWhit = GROUP_NODE_ELEMENT.AREA,
                SeparatorCount = 0
            });
            m_path_id_onfigurations.Add(TREE_NODE_TYPE.GROUP, new PathIdConfiguration
            {
                StartWhit = GROUP_NODE_ELEMENT.GROUP,
                SeparatorCount = 0
            });
            // The default row is matched by an empty MWM_PATH_ID in its own query, so no start
            // element applies to this entry.
            m_path_id_onfigurations.Add(TREE_NODE_TYPE.DEFAULT, new PathIdConfiguration
            {
                StartWhit = null,
                SeparatorCount = 0
            });

        }

        /// <summary>
        /// Chooses between the terminal-level branch and the attribute cascade using the count of
        /// matching terminal-level rows. In the cascade, each level is queried only while the
        /// previous one returned 0, so the first non-zero weight wins. Example: provider gives 0,
        /// bank gives 1.5, and then area, zone, group and default are never queried.
        /// </summary>
        private void GetMachineWeight(SqlTransaction SqlTrx)
        {
            int _definedWeightWithTerminalLevelCount = 0;

            // If the count query throws, the error is logged and the count is 0, so the method
            // falls into the attribute cascade rather than stopping.
            _definedWeightWithTerminalLevelCount = DB_GetDefinedWeightTerminalLevelCount(SqlTrx);
            // The count covers the terminal-level rows for this terminal in this weights set.
            // A count of 1 takes that row directly. A count above 1 is
            // resolved by path priority.
            if (_definedWeightWithTerminalLevelCount > 0)
            {
                // Obtiene el peso utilizando la prioridad de asignacion 
                if (_definedWeightWithTerminalLevelCount > 1)
                {
                    // Example: a provider-terminal row with weight 2 and a group-terminal row with
                    // weight 5 give a count of 2. The priority lookup then returns 2, because
                    // provider-terminal rows are checked first.
                    m_weight = GetDefinedWeightTerminalLevelByPriority(SqlTrx);
                }
                else
                {
                    // Obtiene el unico peso posible MWM_TERMINAL_ID
                    m_weight = DB_GetDefinedWeightTerminalLevel(SqlTrx);
                }
            }
            else
            {
                // Cascada por atributo definido.
                // Obtiene el unico peso posible TE_PROV_ID
                m_weight = DB_GetDefinedWeightProviderLevel(SqlTrx);
                // A result of 0 stands for "not defined". A row that exists but stores 0 or NULL
                // therefore also moves the lookup to the next level.
                if (m_weight == 0)
                {
                    // Obtiene el unico peso posible TE_BANK_ID
                    m_weight = DB_GetDefinedWeightBankLevel(SqlTrx);
                    // The bank level is reached only when no provider row gave a non-zero weight.
                    if (m_weight == 0)
                    {
                        // Obtiene el unico peso posible BK_AREA_ID
                        m_weight = DB_GetDefinedWeightAreaLevel(SqlTrx);
                        // Area rows are keyed by the area id of the terminal's bank.
                        if (m_weight == 0)
                        {
                            // Obtiene el unico peso posible AR_SMOKING
                            m_weight = DB_GetDefinedWeightZoneLevel(SqlTrx);
                            // Zone rows are keyed by the AR_SMOKING value of the terminal's area,
                            // not by an area id.
                            if (m_weight == 0)
                            {
                                // Obtiene el unico peso posible GE_GROUP_ID
                                m_weight = DB_GetDefinedWeightGroupLevel(SqlTrx);
                                // The group level is the last keyed level. After it, only the
                                // default row, which ignores the terminal, remains.
                                if (m_weight == 0)
                                {
                                    // Obtiene el peso por defecto
                                    m_weight = DB_GetDefaultWeight(SqlTrx);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries the three terminal-level path shapes in a fixed order: provider terminal, then
        /// bank terminal, then group terminal. It returns the first non-zero weight. Each call
        /// reuses the shared terminal-specific query with that level's separator count and start
        /// element.
        /// </summary>
        private decimal GetDefinedWeightTerminalLevelByPriority(SqlTransaction SqlTrx)
        {
            decimal _item_weight;

            _item_weight = 0;

            _item_weight = DB_GetDefinedWeightProviderTerminalLevel(SqlTrx);
            if (_item_weight == 0)
            {
                _item_weight = DB_GetDefinedWeightBankTerminalLevel(SqlTrx);
                if (_item_weight == 0)
                {
                    _item_weight = DB_GetDefinedWeightGroupTerminalLevel(SqlTrx);
                }
            }
            // If all three lookups return 0, the result is 0 and GetMachineWeight keeps it. The
            // attribute cascade is not tried on this branch.
            return _item_weight;
        }

        #endregion

        #region Private

        /// <summary>
        /// The default row is identified by an empty MWM_PATH_ID and by MWM_TERMINAL_ID holding the
        /// GROUP_ALL element's value instead of a real terminal id. No terminal parameter is
        /// needed. Each AppendLine adds a newline, which keeps the SQL clauses separated.
        /// </summary>
        private String GetDefaultWeight_Query()
        {
            StringBuilder _build = new StringBuilder();
            _build.AppendLine("    SELECT  MWM_WEIGHT                                                    ");
            _build.AppendLine("    FROM MACHINE_WEIGHTS_MACHINES                                         ");
            _build.AppendLine("    WHERE MWM_WEIGHTS_ID = @pWeightsId                                    ");
            _build.AppendLine("      AND MWM_PATH_ID = ''                                                ");
            _build.AppendLine("      AND MWM_TERMINAL_ID = @pTypeAll                                     ");
            return _build.ToString();
        }

        // get Defined Weights By DefaultWeight
        private Decimal DB_GetDefaultWeight(SqlTransaction SqlTrx)
        {

            Decimal _weight;

            _weight = 0;

            // Like every lookup here, any exception is logged with the ids and swallowed, so
            // callers see 0 and cannot tell a failure from a missing row.
            try
            {
                using (SqlCommand _cmd = new SqlCommand(GetDefaultWeight_Query(), SqlTrx.Connection, SqlTrx))
                {

                    _cmd.Parameters.Add("@pWeightsId", SqlDbType.BigInt).Value = WeightsId;
                    // The enum is bound as its integer value, which must match the id stored in
                    // MWM_TERMINAL_ID for the default row.
                    _cmd.Parameters.Add("@pTypeAll", SqlDbType.Int).Value = GROUP_NODE_ELEMENT.GROUP_ALL;
                    
                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                   {
                        // With no row, _weight stays 0. With several rows, each read overwrites
                        // the last, so the final row returned wins.
                        while (_reader.Read())
                        {
                            // A NULL weight becomes 0, which the cascade treats the same as an
                            // undefined weight.
                            _weight = _reader[DB_WEIGHT] == DBNull.Value ? 0 : _reader.GetDecimal(DB_WEIGHT);
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(string.Format("MachineWeight.DB_GetDefaultWeight -> WeightsId: {0}", WeightsId));
                Log.Exception(_ex);
            }

            return _weight;
        }

        /// <summary>
        /// MWM_TERMINAL_ID holds a group id here. GROUP_ELEMENTS links that group to the terminal
        /// through GE_ELEMENT_ID, and only elements of the TERMINAL type qualify.
        /// </summary>
        private String GetDefinedWeightGroupLevel_Query()
        {
            StringBuilder _build = new StringBuilder();
            _build.AppendLine("      SELECT MWM_WEIGHT                                                                                                ");
            _build.AppendLine("        FROM GROUP_ELEMENTS                                                                                            ");
            _build.AppendLine("  INNER JOIN MACHINE_WEIGHTS_MACHINES ON GE_GROUP_ID = MWM_TERMINAL_ID                                                 ");
            _build.AppendLine("                                   AND   GE_ELEMENT_TYPE = @pTypeTerminals                                             ");
            // Counts '|' characters by comparing the length before and after removing them. For
            // example, a path 'a|b|c' has length 5, drops to 3 without pipes, and so has 2
            // separators.
            _build.AppendLine("                                   AND   (LEN(MWM_PATH_ID) - LEN(REPLACE(MWM_PATH_ID, '|', ''))) = @pSeparatorsCount   ");
            // Compares only the path's first character with the start element's decimal text.
            _build.AppendLine("                                   AND   SUBSTRING(MWM_PATH_ID, 1 ,1) = @pStartWith                                    ");
            _build.AppendLine("       WHERE MWM_WEIGHTS_ID = @pWeightsId                                                                              ");
            _build.AppendLine("       AND   GE_ELEMENT_ID = @pTerminalId                                                                             ");

            return _build.ToString();
        }

        // get Defined Weights By Group
        private Decimal DB_GetDefinedWeightGroupLevel(SqlTransaction SqlTrx)
        {
            Decimal _weight;
            _weight = 0;

            try
            {
                using (SqlCommand _cmd = new SqlCommand(GetDefinedWeightGroupLevel_Query(), SqlTrx.Connection, SqlTrx))
                {

                    _cmd.Parameters.Add("@pWeightsId", SqlDbType.BigInt).Value = WeightsId;
                    _cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
                    // GROUP_NODE_ELEMENT.TERMINAL is sent as a number so it can match
                    // GE_ELEMENT_TYPE.
                    _cmd.Parameters.Add("@pTypeTerminals", SqlDbType.BigInt).Value = GROUP_NODE_ELEMENT.TERMINAL;
                    _cmd.Parameters.Add("@pSeparatorsCount", SqlDbType.Int).Value = m_path_id_onfigurations[TREE_NODE_TYPE.GROUP].SeparatorCount;
                    // The nullable start element is cast to Int32 and then turned into text, so
                    // that it can be compared with the single character taken by SUBSTRING.
                    _cmd.Parameters.Add("@pStartWith", SqlDbType.NVarChar).Value = ((Int32)(m_path_id_onfigurations[TREE_NODE_TYPE.GROUP].StartWhit)).ToString();

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        // A terminal that belongs to several weighted groups yields several rows.
                        // The query has no ORDER BY, so which weight is read last, and therefore
                        // kept, is not fixed.
                        while (_reader.Read())
                        {
                            _weight = _reader[DB_WEIGHT] == DBNull.Value ? 0 : _reader.GetDecimal(DB_WEIGHT);
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(string.Format("MachineWeight.DB_GetDefinedWeightGroupLevel -> WeightsId: {0},  TerminalId: {1}", WeightsId, TerminalId));
                Log.Exception(_ex);
            }

            return _weight;
        }

        /// <summary>
        /// Walks from the terminal through its bank to the bank's area. The zone row is the one
        /// whose MWM_TERMINAL_ID equals that area's AR_SMOKING value and whose path is area-rooted
        /// with no separators.
        /// </summary>
        private String GetDefinedWeightZoneLevel_Query()
        {
            StringBuilder _build = new StringBuilder();
            _build.AppendLine("      SELECT MWM_WEIGHT                                                                                                ");
            _build.AppendLine("        FROM AREAS                                                                                                     ");
            _build.AppendLine("  INNER JOIN BANKS ON BK_AREA_ID = AR_AREA_ID                                                                          ");
            _build.AppendLine("  INNER JOIN TERMINALS ON TE_BANK_ID = BK_BANK_ID                                                                      ");
            _build.AppendLine("  INNER JOIN MACHINE_WEIGHTS_MACHINES ON AR_SMOKING = MWM_TERMINAL_ID                                                  ");
            _build.AppendLine("                                   AND   (LEN(MWM_PATH_ID) - LEN(REPLACE(MWM_PATH_ID, '|', ''))) = @pSeparatorsCount   ");
            _build.AppendLine("                                   AND   SUBSTRING(MWM_PATH_ID, 1 ,1) = @pStartWith                                    ");
            _build.AppendLine("       WHERE MWM_WEIGHTS_ID = @pWeightsId                                                                              ");
            _build.AppendLine("       AND   TE_TERMINAL_ID = @pTerminalId                                                                             ");

            return _build.ToString();
        }

        // get Defined Weights By Zone
        private Decimal DB_GetDefinedWeightZoneLevel(SqlTransaction SqlTrx)
        {
            Decimal _weight;
            _weight = 0;

            try
            {
                using (SqlCommand _cmd = new SqlCommand(GetDefinedWeightZoneLevel_Query(), SqlTrx.Connection, SqlTrx))
                {

                    _cmd.Parameters.Add("@pWeightsId", SqlDbType.BigInt).Value = WeightsId;
                    _cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
                    // The zone entry uses 0 separators, so only bare area-rooted paths match.
                    _cmd.Parameters.Add("@pSeparatorsCount", SqlDbType.Int).Value = m_path_id_onfigurations[TREE_NODE_TYPE.ZONE].SeparatorCount;
                    _cmd.Parameters.Add("@pStartWith", SqlDbType.NVarChar).Value = ((Int32)(m_path_id_onfigurations[TREE_NODE_TYPE.ZONE].StartWhit)).ToString();

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        while (_reader.Read())
                        {
                            _weight = _reader[DB_WEIGHT] == DBNull.Value ? 0 : _reader.GetDecimal(DB_WEIGHT);
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(string.Format("MachineWeight.DB_GetDefinedWeightZoneLevel -> WeightsId: {0},  TerminalId: {1}", WeightsId, TerminalId));
                Log.Exception(_ex);
            }

            return _weight;
        }


        /// <summary>
        /// The area row is keyed by BK_AREA_ID of the terminal's bank, with an area-rooted path
        /// containing one separator.
        /// </summary>
        private String GetDefinedWeightAreaLevel_Query()
        {
            StringBuilder _build = new StringBuilder();
            _build.AppendLine("      SELECT MWM_WEIGHT                                                                                                ");
            _build.AppendLine("        FROM BANKS                                                                                                     ");
            _build.AppendLine("  INNER JOIN TERMINALS ON TE_BANK_ID = BK_BANK_ID                                                                      ");
            _build.AppendLine("  INNER JOIN MACHINE_WEIGHTS_MACHINES ON BK_AREA_ID = MWM_TERMINAL_ID                                                  ");
            _build.AppendLine("                                   AND   (LEN(MWM_PATH_ID) - LEN(REPLACE(MWM_PATH_ID, '|', ''))) = @pSeparatorsCount   ");
            _build.AppendLine("                                   AND   SUBSTRING(MWM_PATH_ID, 1 ,1) = @pStartWith                                    ");
            _build.AppendLine("       WHERE MWM_WEIGHTS_ID = @pWeightsId                                                                              ");
            _build.AppendLine("       AND   TE_TERMINAL_ID = @pTerminalId                                                                             ");

            return _build.ToString();
        }

        // get Defined Weights By Area
        private Decimal DB_GetDefinedWeightAreaLevel(SqlTransaction SqlTrx)
        {

            Decimal _weight;
            _weight = 0;

            try
            {
                using (SqlCommand _cmd = new SqlCommand(GetDefinedWeightAreaLevel_Query(), SqlTrx.Connection, SqlTrx))
                {

                    _cmd.Parameters.Add("@pWeightsId", SqlDbType.BigInt).Value = WeightsId;
                    _cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
                    // The area entry uses 1 separator. The provider-terminal entry uses the same
                    // count, but a different start element keeps the two apart.
                    _cmd.Parameters.Add("@pSeparatorsCount", SqlDbType.Int).Value = m_path_id_onfigurations[TREE_NODE_TYPE.AREA].SeparatorCount;
                    _cmd.Parameters.Add("@pStartWith", SqlDbType.NVarChar).Value = ((Int32)(m_path_id_onfigurations[TREE_NODE_TYPE.AREA].StartWhit)).ToString();

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        while (_reader.Read())
                        {
                            _weight = _reader[DB_WEIGHT] == DBNull.Value ? 0 : _reader.GetDecimal(DB_WEIGHT);
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(string.Format("MachineWeight.DB_GetDefinedWeightAreaLevel -> WeightsId: {0},  TerminalId: {1}", WeightsId, TerminalId));
                Log.Exception(_ex);
            }

            return _weight;
        }

        /// <summary>
        /// The bank row is keyed by the terminal's TE_BANK_ID, with an area-rooted path containing
        /// two separators.
        /// </summary>
        private String GetDefinedWeightBankLevel_Query()
        {
            StringBuilder _build = new StringBuilder();
            _build.AppendLine("      SELECT MWM_WEIGHT                                                                                                ");
            _build.AppendLine("        FROM TERMINALS                                                                                                 ");
            _build.AppendLine("  INNER JOIN MACHINE_WEIGHTS_MACHINES ON TE_BANK_ID = MWM_TERMINAL_ID                                                  ");
            _build.AppendLine("                                   AND   (LEN(MWM_PATH_ID) - LEN(REPLACE(MWM_PATH_ID, '|', ''))) = @pSeparatorsCount   ");
            _build.AppendLine("                                   AND   SUBSTRING(MWM_PATH_ID, 1 ,1) = @pStartWith                                    ");
            _build.AppendLine("       WHERE MWM_WEIGHTS_ID = @pWeightsId                                                                              ");
            _build.AppendLine("       AND   TE_TERMINAL_ID = @pTerminalId                                                                             ");

            return _build.ToString();
        }

        // get Defined Weights By Bank
        private Decimal DB_GetDefinedWeightBankLevel(SqlTransaction SqlTrx)
        {

            Decimal _weight;
            _weight = 0;

            try
            {
                using (SqlCommand _cmd = new SqlCommand(GetDefinedWeightBankLevel_Query(), SqlTrx.Connection, SqlTrx))
                {

                    _cmd.Parameters.Add("@pWeightsId", SqlDbType.BigInt).Value = WeightsId;
                    _cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
                    _cmd.Parameters.Add("@pSeparatorsCount", SqlDbType.Int).Value = m_path_id_onfigurations[TREE_NODE_TYPE.BANK].SeparatorCount;
                    _cmd.Parameters.Add("@pStartWith", SqlDbType.NVarChar).Value = ((Int32)(m_path_id_onfigurations[TREE_NODE_TYPE.BANK].StartWhit)).ToString();

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        while (_reader.Read())
                        {
                            _weight = _reader[DB_WEIGHT] == DBNull.Value ? 0 : _reader.GetDecimal(DB_WEIGHT);
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(string.Format("MachineWeight.DB_GetDefinedWeightBankLevel -> WeightsId: {0},  TerminalId: {1}", WeightsId, TerminalId));
                Log.Exception(_ex);
            }

            return _weight;
        }


        /// <summary>
        /// The provider row is keyed by the terminal's TE_PROV_ID, with a provider-rooted path
        /// containing no separators.
        /// </summary>
        private String GetDefinedWeightProviderLevel_Query()
        {
            StringBuilder _build = new StringBuilder();
            _build.AppendLine("      SELECT MWM_WEIGHT                                                                                                ");
            _build.AppendLine("        FROM TERMINALS                                                                                                 ");
            _build.AppendLine("  INNER JOIN MACHINE_WEIGHTS_MACHINES ON TE_PROV_ID = MWM_TERMINAL_ID                                                  ");
            _build.AppendLine("                                   AND   (LEN(MWM_PATH_ID) - LEN(REPLACE(MWM_PATH_ID, '|', ''))) = @pSeparatorsCount   ");
            _build.AppendLine("                                   AND   SUBSTRING(MWM_PATH_ID, 1 ,1) = @pStartWith                                    ");
            _build.AppendLine("       WHERE MWM_WEIGHTS_ID = @pWeightsId                                                                              ");
            _build.AppendLine("       AND   TE_TERMINAL_ID = @pTerminalId                                                                             ");

            return _build.ToString();
        }

        // get Defined Weights By Provider
        private Decimal DB_GetDefinedWeightProviderLevel(SqlTransaction SqlTrx)
        {
            Decimal _weight;
            _weight = 0;

            try
            {
                using (SqlCommand _cmd = new SqlCommand(GetDefinedWeightProviderLevel_Query(), SqlTrx.Connection, SqlTrx))
                {

                    _cmd.Parameters.Add("@pWeightsId", SqlDbType.BigInt).Value = WeightsId;
                    _cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
                    // A provider-terminal row has the same start element but one separator, so it
                    // cannot be mistaken for a provider row.
                    _cmd.Parameters.Add("@pSeparatorsCount", SqlDbType.Int).Value = m_path_id_onfigurations[TREE_NODE_TYPE.PROVIDER].SeparatorCount;
                    _cmd.Parameters.Add("@pStartWith", SqlDbType.NVarChar).Value = ((Int32)(m_path_id_onfigurations[TREE_NODE_TYPE.PROVIDER].StartWhit)).ToString();

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                   {
                        while (_reader.Read())
                        {
                            _weight = _reader[DB_WEIGHT] == DBNull.Value ? 0 : _reader.GetDecimal(DB_WEIGHT);
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(string.Format("MachineWeight.DB_GetDefinedWeightProviderLevel -> WeightsId: {0},  TerminalId: {1}", WeightsId, TerminalId));
                Log.Exception(_ex);
            }

            return _weight;
        }

        /// <summary>
        /// Accepts any terminal-level path, so this is meant to be used only when the count query
        /// found exactly one row.
        /// </summary>
        private String GetDefinedWeightTerminalLevel_Query()
        {
            StringBuilder _build = new StringBuilder();
            _build.AppendLine("    SELECT  MWM_WEIGHT                                                                ");
            _build.AppendLine("    FROM MACHINE_WEIGHTS_MACHINES                                                     ");
            _build.AppendLine("    WHERE MWM_WEIGHTS_ID = @pWeightsId                                                ");
            _build.AppendLine("    AND   MWM_TERMINAL_ID = @pTerminalId                                              ");
            // Appends the same three-way path filter that the count query uses, so this query
            // reads exactly the rows that were counted.
            _build.Append(GetTerminalLevelPathFilter());

            return _build.ToString();
        }


        // get Defined Weights By Terminal
        private Decimal DB_GetDefinedWeightTerminalLevel(SqlTransaction SqlTrx)
        {

            Decimal _weight;
            _weight = 0;

            try
            {
                using (SqlCommand _cmd = new SqlCommand(GetDefinedWeightTerminalLevel_Query(), SqlTrx.Connection, SqlTrx))
                {

                    _cmd.Parameters.Add("@pWeightsId", SqlDbType.BigInt).Value = WeightsId;
                    _cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
                    // Adds the six parameters that the appended filter references. Without them,
                    // execution fails, the error is logged, and 0 is returned.
                    AddTerminalLevelPathParameters(_cmd);

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                   {
                        while (_reader.Read())
                        {
                            _weight = _reader[DB_WEIGHT] == DBNull.Value ? 0 : _reader.GetDecimal(DB_WEIGHT);
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(string.Format("MachineWeight.DB_GetDefinedWeightTerminalLevel -> WeightsId: {0},  TerminalId: {1}", WeightsId, TerminalId));
                Log.Exception(_ex);
            }

            return _weight;
        }

        /// <summary>
        /// Shared by the three priority lookups. The caller binds the separator count and start
        /// element of one terminal-level shape, so at most the rows of that one shape match.
        /// </summary>
        private String GetDefinedWeightTerminalSpecificLevel_Query()
        {
            StringBuilder _build = new StringBuilder();
            _build.AppendLine("    SELECT  MWM_WEIGHT                                                                ");
            _build.AppendLine("    FROM MACHINE_WEIGHTS_MACHINES                                                     ");
            _build.AppendLine("    WHERE MWM_WEIGHTS_ID = @pWeightsId                                                ");
            _build.AppendLine("    AND   MWM_TERMINAL_ID = @pTerminalId                                              ");
            _build.AppendLine("    AND   (LEN(MWM_PATH_ID) - LEN(REPLACE(MWM_PATH_ID, '|', ''))) = @pSeparatorsCount ");
            _build.AppendLine("    AND   SUBSTRING(MWM_PATH_ID, 1 ,1) = @pStartWith                                  ");

            return _build.ToString();
        }

        // get Defined Weights By Group Terminal
        private Decimal DB_GetDefinedWeightGroupTerminalLevel(SqlTransaction SqlTrx)
        {

            Decimal _weight;
            _weight = 0;

            try
            {
                using (SqlCommand _cmd = new SqlCommand(GetDefinedWeightTerminalSpecificLevel_Query(), SqlTrx.Connection, SqlTrx))
                {

                    _cmd.Parameters.Add("@pWeightsId", SqlDbType.BigInt).Value = WeightsId;
                    _cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
                    // Group-terminal paths are group-rooted with one separator.
                    _cmd.Parameters.Add("@pSeparatorsCount", SqlDbType.Int).Value = m_path_id_onfigurations[TREE_NODE_TYPE.GROUP_TERMINAL].SeparatorCount;
                    _cmd.Parameters.Add("@pStartWith", SqlDbType.NVarChar).Value = ((Int32)(m_path_id_onfigurations[TREE_NODE_TYPE.GROUP_TERMINAL].StartWhit)).ToString();

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        while (_reader.Read())
                        {
                            _weight = _reader[DB_WEIGHT] == DBNull.Value ? 0 : _reader.GetDecimal(DB_WEIGHT);
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(string.Format("MachineWeight.DB_GetDefinedWeightGroupTerminalLevel -> WeightsId: {0},  TerminalId: {1}", WeightsId, TerminalId));
                Log.Exception(_ex);
            }

            return _weight;
        }

        /// <summary>
        /// Same terminal-specific query, bound with the bank-terminal shape: area-rooted with three
        /// separators.
        /// </summary>
        private Decimal DB_GetDefinedWeightBankTerminalLevel(SqlTransaction SqlTrx)
        {

            Decimal _weight;
            _weight = 0;

            try
            {
                using (SqlCommand _cmd = new SqlCommand(GetDefinedWeightTerminalSpecificLevel_Query(), SqlTrx.Connection, SqlTrx))
                {

                    _cmd.Parameters.Add("@pWeightsId", SqlDbType.BigInt).Value = WeightsId;
                    _cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
                    _cmd.Parameters.Add("@pSeparatorsCount", SqlDbType.Int).Value = m_path_id_onfigurations[TREE_NODE_TYPE.BANK_TERMINAL].SeparatorCount;
                    _cmd.Parameters.Add("@pStartWith", SqlDbType.NVarChar).Value = ((Int32)(m_path_id_onfigurations[TREE_NODE_TYPE.BANK_TERMINAL].StartWhit)).ToString();

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                   {
                        while (_reader.Read())
                        {
                            _weight = _reader[DB_WEIGHT] == DBNull.Value ? 0 : _reader.GetDecimal(DB_WEIGHT);
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(string.Format("MachineWeight.DB_GetDefinedWeightBankTerminalLevel -> WeightsId: {0},  TerminalId: {1}", WeightsId, TerminalId));
                Log.Exception(_ex);
            }

            return _weight;
        }

        /// <summary>
        /// Same terminal-specific query, bound with the provider-terminal shape: provider-rooted
        /// with one separator. This is checked first by the priority lookup.
        /// </summary>
        private Decimal DB_GetDefinedWeightProviderTerminalLevel(SqlTransaction SqlTrx)
        {

            Decimal _weight;
            _weight = 0;

            try
            {
                using (SqlCommand _cmd = new SqlCommand(GetDefinedWeightTerminalSpecificLevel_Query(), SqlTrx.Connection, SqlTrx))
                {

                    _cmd.Parameters.Add("@pWeightsId", SqlDbType.BigInt).Value = WeightsId;
                    _cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
                    _cmd.Parameters.Add("@pSeparatorsCount", SqlDbType.Int).Value = m_path_id_onfigurations[TREE_NODE_TYPE.PROVIDER_TERMINAL].SeparatorCount;
                    _cmd.Parameters.Add("@pStartWith", SqlDbType.NVarChar).Value = ((Int32)(m_path_id_onfigurations[TREE_NODE_TYPE.PROVIDER_TERMINAL].StartWhit)).ToString();

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        while (_reader.Read())
                        {
                            _weight = _reader[DB_WEIGHT] == DBNull.Value ? 0 : _reader.GetDecimal(DB_WEIGHT);
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(string.Format("MachineWeight.DB_GetDefinedWeightProviderTerminalLevel -> WeightsId: {0},  TerminalId: {1}", WeightsId, TerminalId));
                Log.Exception(_ex);
            }

            return _weight;
        }

        /// <summary>
        /// Shared by the count query and the single-row query, which keeps both in step when the
        /// set of terminal-level shapes changes. The text starts with AND, so it must follow a
        /// WHERE clause. The outer parentheses keep the ORs from bypassing the weights-set and
        /// terminal conditions before it.
        /// </summary>
        private String GetTerminalLevelPathFilter()
        {
            StringBuilder _build = new StringBuilder();
            _build.AppendLine("    AND ( ((LEN(MWM_PATH_ID) - LEN(REPLACE(MWM_PATH_ID, '|', ''))) = @pProvTermSeparators  AND SUBSTRING(MWM_PATH_ID, 1 ,1) = @pProvTermStartWith) ");
            _build.AppendLine("       OR ((LEN(MWM_PATH_ID) - LEN(REPLACE(MWM_PATH_ID, '|', ''))) = @pBankTermSeparators  AND SUBSTRING(MWM_PATH_ID, 1 ,1) = @pBankTermStartWith) ");
            _build.AppendLine("       OR ((LEN(MWM_PATH_ID) - LEN(REPLACE(MWM_PATH_ID, '|', ''))) = @pGroupTermSeparators AND SUBSTRING(MWM_PATH_ID, 1 ,1) = @pGroupTermStartWith) ) ");
            return _build.ToString();
        }

        /// <summary>
        /// Binds every parameter named in GetTerminalLevelPathFilter from the three *_TERMINAL
        /// dictionary entries. Call it on any command whose text includes that filter.
        /// </summary>
        private void AddTerminalLevelPathParameters(SqlCommand Cmd)
        {
            Cmd.Parameters.Add("@pProvTermSeparators", SqlDbType.Int).Value = m_path_id_onfigurations[TREE_NODE_TYPE.PROVIDER_TERMINAL].SeparatorCount;
            Cmd.Parameters.Add("@pProvTermStartWith", SqlDbType.NVarChar).Value = ((Int32)(m_path_id_onfigurations[TREE_NODE_TYPE.PROVIDER_TERMINAL].StartWhit)).ToString();
            Cmd.Parameters.Add("@pBankTermSeparators", SqlDbType.Int).Value = m_path_id_onfigurations[TREE_NODE_TYPE.BANK_TERMINAL].SeparatorCount;
            Cmd.Parameters.Add("@pBankTermStartWith", SqlDbType.NVarChar).Value = ((Int32)(m_path_id_onfigurations[TREE_NODE_TYPE.BANK_TERMINAL].StartWhit)).ToString();
            Cmd.Parameters.Add("@pGroupTermSeparators", SqlDbType.Int).Value = m_path_id_onfigurations[TREE_NODE_TYPE.GROUP_TERMINAL].SeparatorCount;
            Cmd.Parameters.Add("@pGroupTermStartWith", SqlDbType.NVarChar).Value = ((Int32)(m_path_id_onfigurations[TREE_NODE_TYPE.GROUP_TERMINAL].StartWhit)).ToString();
        }

        /// <summary>
        /// COUNT(MWM_WEIGHT) skips NULL weights. For example, two matching rows, one of them with a
        /// NULL weight, give a count of 1, which sends GetMachineWeight to the single-row lookup.
        /// </summary>
        private String GetDefinedWeightTerminalLevelCount_Query()
        {
            StringBuilder _build = new StringBuilder();
            _build.AppendLine("    SELECT  COUNT(MWM_WEIGHT) AS DEFINED_TERMINAL_WEIGHT_COUNT            ");
            _build.AppendLine("    FROM MACHINE_WEIGHTS_MACHINES                                         ");
            _build.AppendLine("    WHERE MWM_WEIGHTS_ID = @pWeightsId                                    ");
            _build.AppendLine("    AND   MWM_TERMINAL_ID = @pTerminalId                                  ");
            _build.Append(GetTerminalLevelPathFilter());

            return _build.ToString();
        }

        // get count of Defined Weights By Terminal
        private Int32 DB_GetDefinedWeightTerminalLevelCount(SqlTransaction SqlTrx)
        {

            Int32 _definedTerminalLevelCount;

            _definedTerminalLevelCount = 0;

            try
            {
                // On failure the count stays 0, which sends GetMachineWeight into the attribute
                // cascade.
                using (SqlCommand _cmd = new SqlCommand(GetDefinedWeightTerminalLevelCount_Query(), SqlTrx.Connection, SqlTrx))
                {

                    _cmd.Parameters.Add("@pWeightsId", SqlDbType.BigInt).Value = WeightsId;
                    _cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
                    AddTerminalLevelPathParameters(_cmd);

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        while (_reader.Read())
                        {
                            // An aggregate without GROUP BY returns exactly one row, so this loop
                            // runs once. COUNT yields an int, which matches GetInt32.
                            _definedTerminalLevelCount  = _reader[DB_DEFINED_TERMINAL_WEIGHT_COUNT] == DBNull.Value ? 0 : _reader.GetInt32(DB_DEFINED_TERMINAL_WEIGHT_COUNT );
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(string.Format("MachineWeight.DB_GetDefinedWeightTerminalLevelCount -> WeightsId: {0},  TerminalId: {1}", WeightsId, TerminalId));
                Log.Exception(_ex);
            }

            return _definedTerminalLevelCount;
        }

        #endregion
    }
}
