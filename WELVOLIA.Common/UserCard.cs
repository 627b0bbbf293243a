/*
 * Loads one card linked to a GUI user, keeps its PIN and block state in memory, and writes that
 * state back. A lookup fills the fields from CARDS joined to GUI_USERS by card type plus user id,
 * track data or both; the update rewrites the row chosen by user id and card type from the same
 * fields, so Id and CardType must be set before PIN methods run. CheckUserPin counts wrong PINs
 * and, at MAX_PIN_ERRORS, blocks the card and disables the user login in one transaction.
 * NewTrackData creates and links new track data. Each database step sets Status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Accounts.Application.Controllers;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using Bralavia.Accounts.Application.BusinessLayer.CardNumber.Dtos;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Permissions.Application.Controllers;
using Bralavia.Permissions.Application.Controllers.Interfaces;

namespace WELVOLIA.Common
{
    public class UserCard
    {
        #region Attributes

        /// <summary>
        /// These indexes match the column positions DB_GetCardData reads; the reader itself uses
        /// literal numbers.
        /// </summary>
        private const short FIELD_USERDATA_TRACKDATA       = 0;
        private const short FIELD_USERDATA_HOLDERNAME      = 1;
        private const short FIELD_USERDATA_USERNAME        = 2;
        private const short FIELD_USERDATA_LINKED_TYPE     = 3;
        private const short FIELD_USERDATA_LINKED_ID       = 4;
        private const short FIELD_USERDATA_BLOCK_REASON    = 5;
        private const short FIELD_USERDATA_BLOCK_DATETIME  = 6;
        private const short FIELD_USERDATA_PIN             = 7;
        private const short FIELD_USERDATA_CHANGED         = 8;
        private const short FIELD_USERDATA_EXPIRES         = 9;
        private const short FIELD_USERDATA_ERRORS          = 10;
        /// <summary>
        /// Wrong PINs give NotMatch at counts 1 and 2; reaching 3 calls BlockUser.
        /// </summary>
        private const Int16 MAX_PIN_ERRORS = 3;

        private Int32               m_id;
        private string              m_holder_name;
        private string              m_username;
        private WCP_CardTypes       m_card_type;

        private String              m_trackdata;
        private String              m_pin;
        private DateTime?           m_pin_updated;
        private DateTime?           m_pin_expires;
        private Int32               m_pin_errors;
        private AccountBlockReason  m_block_reason;
        private DateTime?           m_block_datetime;
        private UserCardStatus      m_status;

        #endregion

        #region Public Properties

        public Int32 Id
        {
            get { return m_id; }
            set { m_id = value; ; }
        }
        public String HolderName
        {
            get { return m_holder_name; }
            set { m_holder_name = value; }
        }
        public String UserName
        {
            get { return m_username; }
            set { m_username = value; }
        }
        public String TrackData
        {
            get { return m_trackdata; }
            set { m_trackdata = value; }
        }
        public WCP_CardTypes CardType
        {
            get { return m_card_type; }
            set { m_card_type = value; }
        }
        public String Pin
        {
            get { return m_pin; }
            set { m_pin = value; }
        }
        public DateTime? PinUpdated
        {
            get { return m_pin_updated; }
            set { m_pin_updated = value; }
        }
        public DateTime? PinExpires
        {
            get { return m_pin_expires; }
            set { m_pin_expires = value; }
        }
        public Int32 PinErrors
        {
            get { return m_pin_errors; }
            set { m_pin_errors = value; }
        }
        public DateTime? BlockDatetime
        {
            get { return m_block_datetime; }
            set { m_block_datetime = value; }
        }
        public AccountBlockReason BlockReason
        {
            get { return m_block_reason; }
            set { m_block_reason = value; }
        }
        public UserCardStatus Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize is not called, so fields the lookup does not set keep their default values,
        /// such as null strings, when no row is found.
        /// </summary>
        public UserCard(Int32 UserId, WCP_CardTypes CardType)
        {
            GetCardData(UserId, String.Empty, CardType);
        }

        /// <summary>
        /// With empty track data no lookup runs and Status stays NoExist from Initialize.
        /// </summary>
        public UserCard(String TrackData, WCP_CardTypes CardType)
        {
            Initialize();
            if (!String.IsNullOrEmpty(TrackData))
            {
                GetCardData(TrackData, CardType);
            }
        }

        /// <summary>
        /// Looks up only for a positive id; a non-empty TrackData then requires rows to match both
        /// keys.
        /// </summary>
        public UserCard(Int32 UserId, String TrackData, WCP_CardTypes CardType)
        {
            Initialize();
            if (UserId > 0)
            {
                GetCardData(UserId, TrackData, CardType);                
            }
        }
        #endregion

        #region Methods

        #region Public
        /// <summary>
        /// Get information of UserCard of DataBase by User Id.
        /// </summary>
        public Boolean GetCardData(Int32 UserId, WCP_CardTypes CardType)
        {

            return GetCardData(UserId, String.Empty, CardType);
        }
        /// <summary>
        /// Get information of UserCard of DataBase by Track Data.
        /// </summary>
        public Boolean GetCardData(String TrackData, WCP_CardTypes CardType)
        {
            return GetCardData(0, TrackData, CardType);
        }
        /// <summary>
        /// Get information of UserCard of DataBase by User Id and Track Data.
        /// </summary>
        public Boolean GetCardData(Int32 UserId, String TrackData, WCP_CardTypes CardType)
        {
            // The keys are stored first because GetCardDataQuery and its parameters read them from
            // the fields; a found row then overwrites them. False means no row or an error, and
            // Status tells which.
            m_id = UserId;
            m_trackdata = TrackData;
            m_card_type = CardType;

            return DB_GetCardData();
        }
        /// <summary>
        /// Check User Pin
        /// </summary>
        public PinCheckStatus CheckUserPin(String PinRequest)
        {
            try
            {
                // A card with no PIN returns EmptyPin without touching the error counter.
                if (String.IsNullOrEmpty(m_pin))
                {
                    return PinCheckStatus.EmptyPin;
                }

                // A card already at the limit is blocked again instead of being compared.
                if (m_pin_errors >= MAX_PIN_ERRORS)
                {
                    return BlockUser();
                }
                else
                {
                    // Exact, case-sensitive comparison against the PIN as trimmed on load. A match
                    // resets the counter and writes the row; the result of that write is not
                    // checked.
                    if (PinRequest == m_pin)
                    {
                        ResetNumTrys();
                        return PinCheckStatus.Match;
                    }
                    else
                    {
                        return AddPinError();
                    }
                }
            }
            catch (Exception _e)
            {
                // Any exception is logged and reported as GeneralError.
                Log.Exception(_e);
            }

            return PinCheckStatus.GeneralError;
        }
        /// <summary>
        /// Reset the pin error counter
        /// </summary>
        public void ResetNumTrys()
        {
            // The update writes every card field held in memory, not only the counter.
            m_pin_errors = 0;
            DB_UpdateCardData();
        }
        /// <summary>
        /// Update Card Pin of a User
        /// </summary>
        public Boolean UpdatePin(String Pin)
        {
            // The row is chosen by Id, so a card must be loaded or Id set first.
            if (m_id <= 0)
            {
                m_status = UserCardStatus.NoExist;
                return false;
            }

            // A null Pin throws NullReferenceException at Trim. PinUpdated takes the database
            // clock; PinExpires is written back unchanged.
            m_pin = Pin.Trim();
            m_pin_errors = 0;
            m_pin_updated = WGDB.Now; ;

            return this.DB_UpdateCardData();
        }

        /// <summary>
        /// Update Card Pin of a User within a SqlTransaction
        /// </summary>
        public Boolean UpdatePin(String Pin, SqlTransaction SqlTrx)
        {
            // Same as UpdatePin(String) but runs in the caller's transaction and leaves committing
            // to the caller.
            if (m_id <= 0)
            {
                m_status = UserCardStatus.NoExist;
                return false;
            }

            m_pin = Pin.Trim();
            m_pin_errors = 0;
            m_pin_updated = WGDB.Now; ;

            return this.DB_UpdateCardData(SqlTrx);
        }

        /// <summary>
        /// Generate a New Card
        /// </summary>
        public Dictionary<ProcessType, bool> NewTrackData()
        {
            Dictionary<ProcessType, bool> _result;
            CardTrackDataDto _card_tracks = null;
            _result = new Dictionary<ProcessType, bool>();

            // Generation and linking share one transaction, committed only when both succeed; each
            // early return leaves it uncommitted. The result holds Generation false alone,
            // Generation true with Assignment false, or both true.
            using (DB_TRX _db_trx = new DB_TRX())
            {
                var response = _cardNumberController.CardNumberBusinessLogic.CreateNewCardTrackData(_db_trx.SqlTransaction);

                if (response.Success)
                {
                    _card_tracks = response.DataOut;
                }

                if (_card_tracks != null && _card_tracks.IsCorrectTrackData)
                {
                    _result.Add(ProcessType.Generation, true);

                    // The field takes the new track data before linking, so it keeps it even when
                    // the link fails.
                    m_trackdata = _card_tracks.ExternalTrackData;

                    if (CardData.DB_LinkCard(m_trackdata, m_card_type, m_id, _db_trx.SqlTransaction))
                    {
                        _result.Add(ProcessType.Assignment, true);
                    }
                    else
                    {
                        _result.Add(ProcessType.Assignment, false);

                        return _result;
                    }
                }
                else
                {
                    _result.Add(ProcessType.Generation, false);
                    return _result;
                }

                _db_trx.Commit();
            }

            return _result;
        }

        #endregion

        #region Private

        /// <summary>
        /// A new controller is built on every access.
        /// </summary>
        private static ICardNumberController _cardNumberController => new CardNumberController(Log.GetLogger());

        /// <summary>
        /// Initialize data of User
        /// </summary>
        private void Initialize()
        {
            // Defaults for an unloaded card: no id, no PIN, no block, Status NoExist.
            m_trackdata  = String.Empty;
            m_holder_name = String.Empty;
            m_username = String.Empty;
            m_id = 0;
            m_card_type = WCP_CardTypes.CARD_TYPE_NOT_ASSIGNED;
            m_pin = String.Empty;
            m_pin_errors = 0;
            m_block_reason = AccountBlockReason.NONE;
            m_block_datetime = null;
            m_pin_expires = null;
            m_pin_updated = null;
            m_status = UserCardStatus.NoExist;
        }
        /// <summary>
        /// AddPinError
        /// </summary>
        private PinCheckStatus AddPinError()
        {
            // The incremented count is stored by BlockUser once it reaches MAX_PIN_ERRORS,
            // otherwise by the plain update; a failed write returns GeneralError.
            m_pin_errors++;

            if (m_pin_errors >= MAX_PIN_ERRORS)
            {
                return BlockUser();
            }

            if (!DB_UpdateCardData())
            {
                return PinCheckStatus.GeneralError;
            }

            return PinCheckStatus.NotMatch;
        }
        /// <summary>
        /// Block User for Pin Incorrect
        /// </summary>
        private PinCheckStatus BlockUser()
        {
            // Block state is set before the transaction so the card update writes it. The card
            // update and DisableUser share one transaction, committed only when the card update
            // succeeds; DisableUser's result is not checked.
            m_status = UserCardStatus.AccountBlocked;
            m_block_reason = AccountBlockReason.WRONG_TITO_PIN;
            m_block_datetime = WGDB.Now;

            using (DB_TRX _db_trx = new DB_TRX())
            {
                if (!DB_UpdateCardData(_db_trx.SqlTransaction))
                {
                    return PinCheckStatus.GeneralError;
                }

                var _userController = new UserLoginController(Log.GetLogger());

                _userController.UserLoginBusinessLogic.DisableUser(m_id, _db_trx.SqlTransaction);
                
                _db_trx.Commit();  
            }
            
            return PinCheckStatus.BlockedUser;
        }

        #region DB

        /// <summary>
        /// Get data User Card of the DataBase
        /// </summary>
        private Boolean DB_GetCardData()
        {
            // GeneralError is set first so any exception leaves that status.
            m_status = UserCardStatus.GeneralError;
            try
            {
                using (DB_TRX _db_trx = new DB_TRX()) 
                {
                    using (SqlCommand _cmd = new SqlCommand(GetCardDataQuery(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        _cmd.Parameters.Add("@pTrackData", SqlDbType.NVarChar, 50).Value = m_trackdata;
                        _cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = m_id;
                        _cmd.Parameters.Add("@pCardType", SqlDbType.Int).Value = (Int32)m_card_type;

                        using (SqlDataReader _reader = _cmd.ExecuteReader())
                        {
                            // No row gives NoExist; only the first row is read.
                            if (!_reader.Read())
                            {
                                m_status = UserCardStatus.NoExist;

                                return false;
                            }

                            // Columns are read by position 0 to 10, and each DBNull becomes an
                            // empty string, zero, null, NONE or CARD_TYPE_NOT_ASSIGNED. Strings
                            // are trimmed, which the exact PIN comparison in CheckUserPin relies
                            // on.
                            m_trackdata         = _reader[0] == DBNull.Value ? String.Empty       : Convert.ToString(_reader[0]).Trim();
                            m_holder_name       = _reader[1] == DBNull.Value ? String.Empty       : Convert.ToString(_reader[1]).Trim();
                            m_username          = _reader[2] == DBNull.Value ? String.Empty       : Convert.ToString(_reader[2]).Trim();
                            m_card_type         = _reader[3] == DBNull.Value ? WCP_CardTypes.CARD_TYPE_NOT_ASSIGNED  : (WCP_CardTypes)_reader[3];
                            m_id                = _reader[4] == DBNull.Value ? 0  : Convert.ToInt32(_reader[4]);
                            m_block_reason      = _reader[5] == DBNull.Value ? AccountBlockReason.NONE : (AccountBlockReason)_reader[5];
                            m_block_datetime    = _reader[6] == DBNull.Value ? (DateTime?)null : (DateTime?)_reader[6];
                            m_pin               = _reader[7] == DBNull.Value ? String.Empty       : Convert.ToString(_reader[7]).Trim();
                            m_pin_updated       = _reader[8] == DBNull.Value ? (DateTime?)null    : (DateTime?)_reader[8];
                            m_pin_expires       = _reader[9] == DBNull.Value ? (DateTime?)null    : (DateTime?)_reader[9];
                            m_pin_errors        = _reader[10] == DBNull.Value ? 0 : Convert.ToInt32(_reader[10]);

                            // A loaded card with a blank PIN gets PinUndefined rather than Ok.
                            m_status            = string.IsNullOrEmpty(m_pin.Trim()) ? UserCardStatus.PinUndefined : UserCardStatus.Ok ;

                            return true;
                        } //sqldatareader
                    } //sqlcammand
                } // DB_TRX
            }
            catch (Exception _ex)
            {
                m_status = UserCardStatus.GeneralError;
                Log.Error(_ex.Message);
            }

            return false;
        }
        /// <summary>
        /// Update Data Card of a user by User ID
        /// </summary>
        private Boolean DB_UpdateCardData()
        {
            // Commits only when the update succeeded, and returns Commit's own result.
            using (DB_TRX _db_trx = new DB_TRX())
            {
                if (DB_UpdateCardData(_db_trx.SqlTransaction))
                {
                    return _db_trx.Commit();
                }
            }

            return false;
        }
        /// <summary>
        /// Update Data Card of a user by User ID with a SQLTransaction
        /// </summary>
        private Boolean DB_UpdateCardData(SqlTransaction SqlTrx)
        {
            // Status starts as GeneralError so an exception, such as a null m_pin at Trim, leaves
            // it.
            m_status = UserCardStatus.GeneralError;

            try
            {
                using (SqlCommand _cmd = new SqlCommand(UpdateCardDataQuery(), SqlTrx.Connection, SqlTrx))
                {
                    _cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = m_id;
                    _cmd.Parameters.Add("@pBlockReason", SqlDbType.Int).Value = m_block_reason;
                    _cmd.Parameters.Add("@pPin", SqlDbType.Char).Value = m_pin.Trim();
                    _cmd.Parameters.Add("@pPinErrors", SqlDbType.Int).Value = m_pin_errors;
                    _cmd.Parameters.Add("@pCardType", SqlDbType.Int).Value = m_card_type;
                    _cmd.Parameters.Add(AddDateParam("@pBlockDatetime", m_block_datetime));
                    _cmd.Parameters.Add(AddDateParam("@pPinExpires", m_pin_expires));
                    _cmd.Parameters.Add(AddDateParam("@pPinChanged", m_pin_updated));

                    // Exactly one row must change; zero or several give NoExist and false, and the
                    // one-argument overload then does not commit.
                    if (_cmd.ExecuteNonQuery() != 1)
                    {
                        m_status = UserCardStatus.NoExist; 
                        return false;
                    }
                    m_status = UserCardStatus.Ok;
                    return true;
                } //sqlcammand
            }
            catch (Exception _ex)
            {
                m_status = UserCardStatus.GeneralError;
                Log.Error(_ex.Message);
            }

            return false;
        }
        #endregion

        /// <summary>
        /// A null date is sent as DBNull.Value so the column is stored as SQL NULL.
        /// </summary>
        private SqlParameter AddDateParam(String Param, DateTime? Value)
        {
            SqlParameter _param;

            _param = new SqlParameter(Param, SqlDbType.DateTime);
            if (Value == null)
            {
                _param.Value = DBNull.Value;
            }
            else
            {
                _param.Value = Value;
            }

            return _param;
        }

        private String GetCardDataQuery()
        {
            // With both an id and track data the row must match both; otherwise either key is
            // enough. Example: Id 0 with track data 'T' builds 'CA_LINKED_ID = @pUserId OR
            // CA_TRACKDATA = @pTrackData', which matches by track data unless a card is linked to
            // id 0.
            String _where = "OR";
            StringBuilder _query;

            if (m_id > 0 && !String.IsNullOrEmpty(m_trackdata))
            {
                _where = "AND";
            }

            _query = new StringBuilder();

            _query.AppendLine("     SELECT   CA_TRACKDATA                                                ");
            _query.AppendLine("            , GU_FULL_NAME                                                ");
            _query.AppendLine("            , GU_USERNAME                                                 ");
            _query.AppendLine("            , CA_LINKED_TYPE                                              ");
            _query.AppendLine("            , CA_LINKED_ID                                                ");
            _query.AppendLine("            , CA_BLOCK_REASON                                             ");
            _query.AppendLine("            , CA_BLOCK_DATETIME                                           ");
            _query.AppendLine("            , CA_PIN                                                      ");
            _query.AppendLine("            , CA_PIN_CHANGED                                              ");
            _query.AppendLine("            , CA_PIN_EXPIRES                                              ");
            _query.AppendLine("            , CA_PIN_ERRORS                                               ");
            _query.AppendLine("            , CA_BLOCK_REASON                                             ");
            _query.AppendLine("       FROM   CARDS                                                       ");
            _query.AppendLine(" INNER JOIN   GUI_USERS  ON  CA_LINKED_ID = GU_USER_ID                    ");
            _query.AppendLine("      WHERE   CA_LINKED_TYPE  = @pCardType                                ");
            // String.Format fills {0} with AND or OR; the key values go in only as parameters.
            _query.AppendLine("        AND ( CA_LINKED_ID    = @pUserId {0} CA_TRACKDATA = @pTrackData ) ");

            return String.Format(_query.ToString(), _where); 
        }
        private String UpdateCardDataQuery()
        {
            String _new_block_reason;
            StringBuilder _query;

            // The stored reason, passed through dbo.BlockReason_ToNewEnumerate, is bitwise OR-ed
            // with @pBlockReason, so an update adds the new reason's bits to those of that result
            // and cannot clear them.
            _new_block_reason = "dbo.BlockReason_ToNewEnumerate(CA_BLOCK_REASON) | @pBlockReason";

            _query = new StringBuilder();
            
            _query.AppendLine(" UPDATE   CARDS                               ");
            _query.AppendLine("    SET   CA_BLOCK_REASON   = {0}             ");
            _query.AppendLine("        , CA_BLOCK_DATETIME = @pBlockDatetime ");
            _query.AppendLine("        , CA_PIN            = @pPin           ");
            _query.AppendLine("        , CA_PIN_CHANGED    = @pPinChanged    ");
            _query.AppendLine("        , CA_PIN_EXPIRES    = @pPinExpires    ");
            _query.AppendLine("        , CA_PIN_ERRORS     = @pPinErrors     ");
            _query.AppendLine("   FROM   CARDS                               ");
            // Rows are chosen by user id and card type only; track data is not part of the filter.
            _query.AppendLine("  WHERE   CA_LINKED_ID      = @pUserId        ");
            _query.AppendLine("    AND   CA_LINKED_TYPE    = @pCardType      ");

            return String.Format(_query.ToString(), _new_block_reason);
        }

        
        /// <summary>
        /// Keys of the dictionary that NewTrackData returns.
        /// </summary>
        public enum ProcessType
        {
            Generation = 1,
            Assignment = 2
        }

        #endregion
        #endregion
    }
}
