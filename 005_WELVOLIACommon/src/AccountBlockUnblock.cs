/*
 * Blocks or unblocks a player account and records the change inside one SQL transaction. A
 * constructor fixes the target blocked state, the requesting source and the blacklist flag. It
 * also changes the passed card's Blocked flag right away. ProceedToBlockUnblockAccount then merges
 * the new block reason with the account's previous reasons. For C2GO sources it first inserts an
 * operation row. It then writes the block through CardData.DB_BlockUnblockCard and saves cashier
 * movements. The overloads without a transaction open their own and commit only when every step
 * succeeds.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common.SELLEVAN;
using WELVOLIA.Entrances.BlackList.Model.Helper;

namespace WELVOLIA.Common
{
  public class AccountBlockUnblock
  {
    private CardData m_card;
    /// <summary>
    /// Defaults to GUI, so when no source is given the reason maps to FROM_GUI and the movement to
    /// ACCOUNT_BLOCKED or ACCOUNT_UNBLOCKED.
    /// </summary>
    private AccountBlockUnblockSource m_block_reason_source = AccountBlockUnblockSource.GUI;
    private string m_text_description = "";
    private bool m_add_to_blacklist = false;
    private bool m_blocked = false;

    /// <summary>
    /// Stays 0 unless a C2GO source inserts an operation. It is not reset between calls on the same
    /// instance.
    /// </summary>
    private Int64 m_operation_id = 0;
    /// <summary>
    /// Only the second constructor or SetAction assign this. SetCardDataBlockReason strips C2GO
    /// reasons only when it equals UNLOCK.
    /// </summary>
    private C2GOLockAction m_lock_action;

    #region Properties

    public CardData Card
    {
      get { return m_card; }
      set { m_card = value; }
    }

    /// <summary>
    /// Read-only, and assigned only by the transactional ProceedToBlockUnblockAccount overload
    /// after a C2GO operation insert.
    /// </summary>
    public Int64 OperationId
    {
      get { return m_operation_id; }
    }

    public AccountBlockUnblockSource BlockReasonSource
    {
      get { return m_block_reason_source; }
      set { m_block_reason_source = value; }
    }

    public String TextDescription
    {
      get { return m_text_description; }
      set { m_text_description = value; }
    }

    public Boolean AddToBlackList
    {
      get { return m_add_to_blacklist; }
      set { m_add_to_blacklist = value; }
    }

    public Boolean Blocked
    {
      get { return m_blocked; }
      set { m_blocked = value; }
    }

    #endregion Properties

    public void SetAction(C2GOLockAction value)
    {
      this.m_lock_action = value;
    }
    #region Constructors

    /// <summary>
    /// Toggles the state: a blocked card is prepared for unblocking and vice versa. The caller's
    /// card is changed at once, before anything is saved.
    /// </summary>
    public AccountBlockUnblock(CardData Card, AccountBlockUnblockSource Type, String TextDescription, Boolean AddToBlacklist)
    {
      this.Card = Card;
      this.BlockReasonSource = Type;
      this.TextDescription = TextDescription;
      this.AddToBlackList = AddToBlacklist;

      this.Card.Blocked = !Card.Blocked;

      this.Blocked = this.Card.Blocked;
    }

    /// <summary>
    /// Derives the target state from Action instead of toggling: LOCK means blocked, anything else
    /// means unblocked. Blocked is not assigned here.
    /// </summary>
    public AccountBlockUnblock(CardData Card, AccountBlockUnblockSource Type, String TextDescription, Boolean AddToBlacklist, C2GOLockAction Action)
    {
      this.Card = Card;
      this.BlockReasonSource = Type;
      this.TextDescription = TextDescription;
      this.AddToBlackList = AddToBlacklist;

      this.SetAction(Action);

      this.Card.Blocked = Action == C2GOLockAction.LOCK;
    }

    #endregion Constructors

    #region Public Methods

    /// <summary>
    /// Runs in its own transaction and discards the resulting card data.
    /// </summary>
    public Boolean ProceedToBlockUnblockAccount(CashierSessionInfo SessionInfo)
    {
      CardData _card_data;

      return ProceedToBlockUnblockAccount(SessionInfo, out _card_data);
    }

    public Boolean ProceedToBlockUnblockAccount(CashierSessionInfo SessionInfo, SqlTransaction SqlTrans)
    {
      CardData _card_data;

      return ProceedToBlockUnblockAccount(SessionInfo, SqlTrans, out _card_data);
    }

    /// <summary>
    /// Opens a DB_TRX and commits only when the inner call returns true. Otherwise the transaction
    /// is disposed without commit, so no partial operation or movement rows remain.
    /// </summary>
    public Boolean ProceedToBlockUnblockAccount(CashierSessionInfo SessionInfo, out CardData pCardData)
    {
      Boolean _ret = false;

      using (DB_TRX _db_trx = new DB_TRX())
      {

        _ret = ProceedToBlockUnblockAccount(SessionInfo, _db_trx.SqlTransaction, out pCardData);

        if (_ret)
        {
          _db_trx.Commit();
        }
      }

      return _ret;
    }

    /// <summary>
    /// Requires the caller's transaction. It returns false on the first failing write without
    /// rolling back, leaving that to whoever owns SqlTrans. On success pCardData ends as a new
    /// CardData, not Card.
    /// </summary>
    public Boolean ProceedToBlockUnblockAccount(CashierSessionInfo SessionInfo, SqlTransaction SqlTrans, out CardData pCardData)
    {
      pCardData = Card;

      // The stored reason is captured before it is overwritten, because it is merged into the new
      // reason and also passed to DB_BlockUnblockCard.
      AccountBlockReason _block_reason_prv = Card.BlockReason;
      CardData _card_block_reason = SetCardDataBlockReason(_block_reason_prv);

      // pCardData still references Card here, so the computed description, reason and blocked
      // state are copied onto it before it is written.
      pCardData.BlockDescription = _card_block_reason.BlockDescription;
      pCardData.BlockReason = _card_block_reason.BlockReason;
      pCardData.Blocked = _card_block_reason.Blocked;

      Int64 _operation_id = 0;
      Int64 _movement_code = 0;

      // Only C2GO sources create an operation. For every other source the operation id and
      // movement code stay 0.
      if (this.BlockReasonSource == AccountBlockUnblockSource.C2GO_EXTERNAL_SYSTEM ||
          this.BlockReasonSource == AccountBlockUnblockSource.C2GO_EXTERNAL_USER   ||
          this.BlockReasonSource == AccountBlockUnblockSource.C2GO_INTERNAL)
      {
        OperationCode _operation_code = OperationCode.BRALAVIA_C2GO_LOCK_UNLOCK;

        // Only C2GO_INTERNAL counts as internal; both external sources share the external movement
        // types.
        bool _is_external = (this.BlockReasonSource != AccountBlockUnblockSource.C2GO_INTERNAL);

        if (_card_block_reason.Blocked)
        {
          // The state chosen comes from the computed card, not the constructor. A C2GO unlock that
          // leaves other reasons still uses the lock movement code.
          _movement_code = _is_external ? MovementType.C2GOLockAccountExternal.GetHashCode() : MovementType.C2GOLockAccountInternal.GetHashCode();
        }
        else
        {
          _movement_code = _is_external ? MovementType.C2GOUnlockAccountExternal.GetHashCode() : MovementType.C2GOUnlockAccountInternal.GetHashCode();
        }

        if (!Operations.DB_InsertOperation(_operation_code,
                                          pCardData.AccountId,
                                          SessionInfo.CashierSessionId,
                                          0,
                                          0,
                                          0,
                                          0,
                                          0,
                                          0,
                                          String.Empty,
                                          out _operation_id,
                                          SqlTrans))
        {
          return false;
        }

        // Kept on the instance so AddCashierMovements can link the C2GO cashier movement to this
        // operation.
        m_operation_id = _operation_id;
      }

      if (!CardData.DB_BlockUnblockCard(pCardData, SessionInfo, _block_reason_prv, _operation_id, this.BlockReasonSource, _movement_code, SqlTrans))
      {
        return false;
      }

      // Sources outside this list, such as EMAIL_VALIDATION or INTRUSION, get no cashier
      // movements. They only log a warning and still return true.
      switch (this.BlockReasonSource)
      {
        case AccountBlockUnblockSource.GUI:
        case AccountBlockUnblockSource.RECEPTION_BLACKLIST:
        case AccountBlockUnblockSource.C2GO_EXTERNAL_SYSTEM:
        case AccountBlockUnblockSource.C2GO_EXTERNAL_USER:
        case AccountBlockUnblockSource.C2GO_INTERNAL:
          if (!AddCashierMovements(SessionInfo, _card_block_reason.Blocked, SqlTrans))
          {
            return false;
          }
          break;

        default:
          Log.Warning(String.Format("Account.cs => ProceedToBlockUnblockAccount() => BlockReasonSource not defined. AccountId: {0} ", _card_block_reason.AccountId));
          break;
      }

      // The returned object carries only AccountId, CurrentBalance, Blocked, BlockDescription and
      // BlockReason.
      pCardData = _card_block_reason;

      return true;
    }

    /// <summary>
    /// Overrides the constructor's target state with an explicit one before running the
    /// transactional flow.
    /// </summary>
    public Boolean ProceedToBlockUnblockAccount(CashierSessionInfo SessionInfo, Boolean Blocked, SqlTransaction SqlTrans, out CardData pCardData)
    {
      this.Blocked = Blocked;
      this.Card.Blocked = Blocked;

      return ProceedToBlockUnblockAccount(SessionInfo, SqlTrans, out pCardData);
    }

    #endregion Public Methods

    #region Private Methods

    private Boolean AddCashierMovements(CashierSessionInfo SessionInfo, Boolean Blocked, SqlTransaction SqlTrans)
    {
      // Passes the operation inserted earlier in ProceedToBlockUnblockAccount, so the C2GO movement
      // is linked to it.
      return AddCashierMovements(SessionInfo, Blocked, m_operation_id, SqlTrans);
    }

    /// <summary>
    /// Saves all rows in one Save call on SqlTrans. Each call adds a generic ACCOUNT_BLOCKED or
    /// ACCOUNT_UNBLOCKED row, because source CASHIER falls to the default mapping. C2GO sources add
    /// a second, source-specific row. A null Blocked maps to the unblock movements.
    /// </summary>
    private Boolean AddCashierMovements(CashierSessionInfo SessionInfo, Boolean? Blocked, Int64 OperationId, SqlTransaction SqlTrans)
    {
      CashierMovementsTable _cashier_movement_table;
      CASHIER_MOVEMENT _movement;

      _cashier_movement_table = new CashierMovementsTable(SessionInfo);
      _movement = this.GetBlockReasonMovementType(Blocked, AccountBlockUnblockSource.CASHIER);

      _cashier_movement_table.Add(0,
                                  _movement,
                                  0,
                                  Card.AccountId,
                                  Card.TrackData);

      if (this.BlockReasonSource == AccountBlockUnblockSource.C2GO_INTERNAL ||
          this.BlockReasonSource == AccountBlockUnblockSource.C2GO_EXTERNAL_USER ||
          this.BlockReasonSource == AccountBlockUnblockSource.C2GO_EXTERNAL_SYSTEM)
      {
        _movement = this.GetBlockReasonMovementType(Blocked, this.BlockReasonSource);

        _cashier_movement_table.Add(OperationId,
                                    _movement,
                                    0,
                                    Card.AccountId,
                                    Card.TrackData);
      }

      if (!_cashier_movement_table.Save(SqlTrans))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns true without writing anything when reception is disabled, so callers treat that case
    /// as success.
    /// </summary>
    public bool AddCashierMovementsBlacklist(CashierSessionInfo SessionInfo, CASHIER_MOVEMENT Movement, SqlTransaction SqlTrans)
    {
      if (!Misc.IsReceptionEnabled())
      {
        return true;
      }

      CashierMovementsTable _cashier_movement_table;

      _cashier_movement_table = new CashierMovementsTable(SessionInfo);

      _cashier_movement_table.Add(0,
                                  Movement,
                                  0,
                                  Card.AccountId,
                                  Card.TrackData);

      if (!_cashier_movement_table.Save(SqlTrans))
      {
        return false;
      }

      return true;
    }
    

    /// <summary>
    /// Builds the target state from Card.Blocked, with the new source reason ORed onto the previous
    /// reasons. An unblock normally clears every reason. A C2GO unlock of a C2GO card instead
    /// removes only C2GO reasons and keeps the account blocked if others remain. Example: previous
    /// C2GO_INTERNAL|BLACKLIST, source C2GO_EXTERNAL_USER, unlock. Stripping leaves BLACKLIST, so
    /// the account stays blocked with reason BLACKLIST.
    /// </summary>
    private CardData SetCardDataBlockReason(AccountBlockReason PreviousReason)
    {
      CardData _card_data = new CardData();

      _card_data.AccountId = this.Card.AccountId;
      _card_data.CurrentBalance = this.Card.CurrentBalance;
      _card_data.Blocked = this.Card.Blocked;
      _card_data.BlockDescription = this.TextDescription;

      _card_data.BlockReason = GetBlockReasonType(PreviousReason);

      if (this.Card.IsCardC2Go)
      {
        if ((this.BlockReasonSource == AccountBlockUnblockSource.C2GO_EXTERNAL_USER ||
            this.BlockReasonSource == AccountBlockUnblockSource.C2GO_EXTERNAL_SYSTEM ||
            this.BlockReasonSource == AccountBlockUnblockSource.C2GO_INTERNAL)
            && !_card_data.Blocked
            && this.m_lock_action == C2GOLockAction.UNLOCK)
        {
          // User and internal C2GO reasons are removed for any C2GO source. The external system
          // reason is removed only when that system itself asks to unlock.
          PreviousReason = this.RemoveBlockReasonC2GO((int)PreviousReason, AccountBlockReason.C2GO_EXTERNAL_USER);
          PreviousReason = this.RemoveBlockReasonC2GO((int)PreviousReason, AccountBlockReason.C2GO_INTERNAL);

          if (this.BlockReasonSource == AccountBlockUnblockSource.C2GO_EXTERNAL_SYSTEM)
          {
            PreviousReason = this.RemoveBlockReasonC2GO((int)PreviousReason, AccountBlockReason.C2GO_EXTERNAL_SYSTEM);
          }

          // Overrides the unblock request: the account remains blocked while any non-C2GO reason
          // survives.
          _card_data.Blocked = PreviousReason != AccountBlockReason.NONE? true : false;
          _card_data.BlockReason = PreviousReason;

          return _card_data;
        }
      }

      // A plain unblock drops all reasons, including those merged from PreviousReason by
      // GetBlockReasonType.
      if (!_card_data.Blocked)
      {
        _card_data.BlockReason = AccountBlockReason.NONE;
      }

      return _card_data;
    }

    /// <summary>
    /// The mask first goes through Accounts.ConvertOldBlockReason. Every enum value still present
    /// in it, except ItemRemove, is ORed back together, and NONE is returned when none remain.
    /// </summary>
    private AccountBlockReason RemoveBlockReasonC2GO(int BitMask, AccountBlockReason ItemRemove)
    {
      int _list;

      AccountBlockReason _result = AccountBlockReason.NONE;

      _list = Accounts.ConvertOldBlockReason(BitMask);

      foreach (AccountBlockReason _item in Enum.GetValues(typeof(AccountBlockReason)))
      {
        if (Accounts.ExistsBlockReasonInMask(_item, _list) && _item != ItemRemove)
        {
          // The first match replaces NONE instead of being ORed, so the NONE value never ends up
          // combined with real reasons.
          _result = _result == AccountBlockReason.NONE ? _item : _result | _item;
        }
      }

      return _result;
    }

    /// <summary>
    /// Unlike the other overload, this one ignores previous reasons: when blocked the reason is
    /// only the source reason, plus BLACKLIST if requested, otherwise NONE.
    /// </summary>
    private CardData SetCardDataBlockReason(Boolean Blocked)
    {
      CardData _card_data = new CardData
      {
        AccountId = this.Card.AccountId,
        CurrentBalance = this.Card.CurrentBalance,
        Blocked = Blocked,
        BlockDescription = this.TextDescription
      };

      _card_data.BlockReason = (_card_data.Blocked ? this.GetBlockReasonType(AccountBlockReason.NONE) : AccountBlockReason.NONE);

      return _card_data;
    }

    /// <summary>
    /// Maps the source to a reason, with FROM_CASHIER for unlisted sources. It adds BLACKLIST when
    /// AddToBlackList is set and ORs in PreviousReason. Example: source GUI, AddToBlackList true,
    /// previous INTRUSION gives INTRUSION|FROM_GUI|BLACKLIST.
    /// </summary>
    private AccountBlockReason GetBlockReasonType(AccountBlockReason PreviousReason = AccountBlockReason.NONE)
    {
      AccountBlockReason _block_reason;

      switch (this.BlockReasonSource)
      {
        case AccountBlockUnblockSource.C2GO_INTERNAL: 
          _block_reason = AccountBlockReason.C2GO_INTERNAL;
          break;

        case AccountBlockUnblockSource.C2GO_EXTERNAL_USER:
          _block_reason = AccountBlockReason.C2GO_EXTERNAL_USER;
          break;

        case AccountBlockUnblockSource.C2GO_EXTERNAL_SYSTEM:
          _block_reason = AccountBlockReason.C2GO_EXTERNAL_SYSTEM;
          break;

        case AccountBlockUnblockSource.GUI:
          _block_reason = AccountBlockReason.FROM_GUI;
          break;

        case AccountBlockUnblockSource.RECEPTION_BLACKLIST:
          // The reception blacklist always carries BLACKLIST, even when AddToBlackList is false.
          _block_reason = AccountBlockReason.FROM_CASHIER | AccountBlockReason.BLACKLIST;
          break;

        case AccountBlockUnblockSource.EMAIL_VALIDATION:
          _block_reason = AccountBlockReason.EMAIL_VALIDATION;
          break;

        case AccountBlockUnblockSource.SYSTEM_LEVEL_DOWNGRADE:
          _block_reason = AccountBlockReason.HOLDER_LEVEL_DOWNGRADE;
          break;

        case AccountBlockUnblockSource.SYSTEM_LEVEL_UPGRADE:
          _block_reason = AccountBlockReason.HOLDER_LEVEL_UPGRADE;
          break;

        case AccountBlockUnblockSource.INTRUSION:
          _block_reason = AccountBlockReason.INTRUSION;
          break;

        default:
          _block_reason = AccountBlockReason.FROM_CASHIER;
          break;
      }

      if (this.AddToBlackList)
      {
        _block_reason |= AccountBlockReason.BLACKLIST;
      }

      if (PreviousReason != AccountBlockReason.NONE)
      {
        _block_reason = PreviousReason | _block_reason;
      }

      return _block_reason;
    }

    private CASHIER_MOVEMENT GetBlockReasonMovementType(Boolean Blocked)
    {
      return GetBlockReasonMovementType(Blocked, this.BlockReasonSource);
    }

    /// <summary>
    /// A null Blocked selects the unlock or unblocked movement. Any source other than the three
    /// C2GO ones, including CASHIER, maps to the generic account movements.
    /// </summary>
    private CASHIER_MOVEMENT GetBlockReasonMovementType(Boolean? Blocked, AccountBlockUnblockSource BlockReasonSource)
    {
      CASHIER_MOVEMENT _movement;

      switch (BlockReasonSource)
      {
        case AccountBlockUnblockSource.C2GO_INTERNAL:
          _movement = Blocked.HasValue && Blocked.Value ? CASHIER_MOVEMENT.C2GO_LOCK_INTERNAL : CASHIER_MOVEMENT.C2GO_UNLOCK_INTERNAL;
          break;

        case AccountBlockUnblockSource.C2GO_EXTERNAL_USER:
        case AccountBlockUnblockSource.C2GO_EXTERNAL_SYSTEM:
          _movement = Blocked.HasValue && Blocked.Value ? CASHIER_MOVEMENT.C2GO_LOCK_EXTERNAL : CASHIER_MOVEMENT.C2GO_UNLCCK_EXTERNAL;
          break;

        case AccountBlockUnblockSource.GUI:
        case AccountBlockUnblockSource.RECEPTION_BLACKLIST:
        default:
          _movement = Blocked.HasValue && Blocked.Value ? CASHIER_MOVEMENT.ACCOUNT_BLOCKED : CASHIER_MOVEMENT.ACCOUNT_UNBLOCKED;
          break;
      }

      return _movement;
    }

    #endregion Private Methods
  }
}
