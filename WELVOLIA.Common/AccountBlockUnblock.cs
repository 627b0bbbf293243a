/*
 * Blocks or unblocks a player account and records the trail for it inside one SQL transaction. A
 * constructor first fixes the target state on the card, either by flipping its current Blocked
 * flag or by following a lock action. ProceedToBlockUnblockAccount then merges the previous block
 * reasons with the reason for the source. For casino integration, PromoBox and withhold sources it
 * also inserts an operation, then it writes the card through CardData.DB_BlockUnblockCard and adds
 * cashier movements. The instance carries state between these steps: the card, the source, the
 * lock action and the operation id set during a run and read when the movements are written.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using WELVOLIA.Common.OperationsBusiness;

namespace WELVOLIA.Common
{
  public class AccountBlockUnblock
  {
    #region " Private members "

    /// <summary>
    /// Card being changed; the core ProceedToBlockUnblockAccount writes the computed block fields
    /// back into this same object.
    /// </summary>
    private CardData m_card;
    private AccountBlockUnblockSource m_block_reason_source;
    private String m_text_description;
    private Boolean m_add_to_blacklist;
    private Boolean m_blocked;
    /// <summary>
    /// Id of the operation inserted for external sources. For other sources it keeps its previous
    /// value, 0 for a new instance, and it is what the source-specific cashier movement is linked
    /// to.
    /// </summary>
    private Int64 m_operation_id;
    /// <summary>
    /// Set only through SetAction, which the five-argument constructor calls; the four-argument
    /// constructor leaves it at the enum's default value.
    /// </summary>
    private C2GOLockAction m_lock_action;

    #endregion " Private members "

    #region " Public Properties "

   
    public CardData Card
    {
      get { return m_card; }
      set { m_card = value; }
    }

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

    public void SetAction(C2GOLockAction value)
    {
      m_lock_action = value;
    }

    #endregion " Public Properties "

    #region " Constructor "

    public AccountBlockUnblock(CardData Card, AccountBlockUnblockSource Type, String TextDescription, Boolean AddToBlacklist)
    {
      this.Card = Card;
      this.BlockReasonSource = Type;
      this.TextDescription = TextDescription;
      this.AddToBlackList = AddToBlacklist;

      // Flips the card's current flag, so this constructor asks for the opposite state: a blocked
      // card becomes unblocked and vice versa. Blocked mirrors the result.
      this.Card.Blocked = !Card.Blocked;
      this.Blocked = this.Card.Blocked;
    }

    public AccountBlockUnblock(CardData Card, AccountBlockUnblockSource Type, String TextDescription, Boolean AddToBlacklist,
                                C2GOLockAction Action)
    {
      this.Card = Card;
      this.BlockReasonSource = Type;
      this.TextDescription = TextDescription;
      this.AddToBlackList = AddToBlacklist;

      SetAction(Action);

      // The target state comes from the action: LOCK means blocked and any other action means
      // unblocked. Unlike the other constructor, this one does not set the Blocked property.
      this.Card.Blocked = (Action == C2GOLockAction.LOCK);
    }

    /// <summary>
    /// Convenience overload that discards the resulting card data and runs in its own transaction.
    /// </summary>
    public Boolean ProceedToBlockUnblockAccount(CashierSessionInfo SessionInfo)
    {
      CardData _dummy;
      return ProceedToBlockUnblockAccount(SessionInfo, out _dummy);
    }

    /// <summary>
    /// Convenience overload for a caller-owned transaction that discards the resulting card data.
    /// </summary>
    public Boolean ProceedToBlockUnblockAccount(CashierSessionInfo SessionInfo, SqlTransaction SqlTrans)
    {
      CardData _dummy;
      return ProceedToBlockUnblockAccount(SessionInfo, SqlTrans, out _dummy);
    }

    //Method to block - unblock from Account BlockUnblock Form
    public Boolean ProceedToBlockUnblockAccount(CashierSessionInfo SessionInfo, out CardData pCardData)
    {
      Boolean _result;

      // Owns its transaction and commits only when the core overload reports success; otherwise
      // the transaction is disposed without a commit.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        _result = ProceedToBlockUnblockAccount(SessionInfo, _db_trx.SqlTransaction, out pCardData);

        if (_result)
        {
          _db_trx.Commit();
        }
      }

      return _result;
    }

    /// <summary>
    /// Runs every step in the caller's transaction and returns false at the first failed step. It
    /// neither commits nor undoes earlier steps, leaving that to whoever owns the transaction.
    /// </summary>
    public Boolean ProceedToBlockUnblockAccount(CashierSessionInfo SessionInfo, SqlTransaction SqlTrans, out CardData pCardData)
    {
      // pCardData starts as the same object as Card, so the next three assignments update Card in
      // place; on success it is replaced by the computed copy.
      pCardData = Card;

      // Read before anything is changed, because the previous reason feeds both the merged bitmask
      // and the database call.
      AccountBlockReason _old_block_reason = Card.BlockReason;
      CardData _account_blocked = SetCardDataBlockReason(_old_block_reason);

      pCardData.BlockDescription = _account_blocked.BlockDescription;
      pCardData.BlockReason = _account_blocked.BlockReason;
      pCardData.Blocked = _account_blocked.Blocked;

      OperationCode _operation_code;
      Int64 _operation_id = 0;
      Int64 _movementType = 0;
      Boolean _is_withhold;
      InsertOperationRequestDto _request;

      // Only these three sources register an operation; for every other source the operation id
      // and the movement type passed on below stay 0.
      if (this.BlockReasonSource == AccountBlockUnblockSource.BLOCK_FROM_CASINO_INTEGRATION
       || this.BlockReasonSource == AccountBlockUnblockSource.BLOCK_FROM_PROMOBOX
       || this.BlockReasonSource == AccountBlockUnblockSource.BLOCK_FROM_WITHHOLD)
      {
        _operation_code = OperationCode.ACCOUNT_BLOCK_UNBLOCK;

        // The flag is false only for the withhold source, which selects the _WITHHOLD movement
        // types. For example, blocking from BLOCK_FROM_WITHHOLD yields
        // Account_Block_Operation_ACCOUNT_BLOCK_WITHHOLD, while blocking from PromoBox yields
        // Account_Block_Operation_ACCOUNT_BLOCK.
        _is_withhold = (this.BlockReasonSource == AccountBlockUnblockSource.BLOCK_FROM_WITHHOLD ? false : true);

        if (_account_blocked.Blocked)
        {
          // GetHashCode turns the chosen enum value into the number handed to DB_BlockUnblockCard.
          _movementType = (_is_withhold ? MovementType.Account_Block_Operation_ACCOUNT_BLOCK : MovementType.Account_Block_Operation_ACCOUNT_BLOCK_WITHHOLD).GetHashCode();
        }
        else
        {
          _movementType = (_is_withhold ? MovementType.Account_Block_Operation_ACCOUNT_UNBLOCK : MovementType.Account_Block_Operation_ACCOUNT_UNBLOCK_WITHHOLD).GetHashCode();
        }

        // Builds an operation request for this account in the cashier session, with every amount
        // zero and an empty text.
        _request = CommonOperationsFactory
                               .Create(SessionInfo.CashierSessionId)
                               .Create(_operation_code,
                                       pCardData.AccountId,
                                       SessionInfo.CashierSessionId,
                                       0,
                                       0,
                                       0,
                                       0,
                                       0,
                                       0,
                                       string.Empty);

        Bralavia.Domain.BusinessLayer.Dtos.ResponseDto<long> _response = InsertOperationFactory.GetOperationsController(Bralavia.Logger.Log.GetLogger()).OperationsBusinessLogic.InsertOperation(_request, SqlTrans);
        // DataOut is read before Success is checked, but it reaches m_operation_id only after the
        // insert succeeded.
        _operation_id = _response.DataOut;

        if (!_response.Success)
        {
          return false;
        }

        m_operation_id = _operation_id;
      }

      // Persists the new block state, passing along the previous reason and the operation id and
      // movement type computed above.
      if (!CardData.DB_BlockUnblockCard(pCardData, SessionInfo, _old_block_reason, _operation_id, BlockReasonSource, _movementType, SqlTrans))
      {
        return false;
      }

      // The listed sources get cashier movements. Upgrade and downgrade only log a warning, and
      // any other source, such as the cashdesk or casino blacklist sources, logs that it is not
      // defined; the method still returns true in those cases.
      switch (BlockReasonSource)
      {
        case AccountBlockUnblockSource.FROM_ACCOUNT_BLOCKUNBLOCK:
        case AccountBlockUnblockSource.BLOCK_FROM_GENERAL_BLACKLIST:
        case AccountBlockUnblockSource.UNBLOCK_FROM_GENERAL_BLACKLIST:
        case AccountBlockUnblockSource.BLOCK_FROM_CASINO_INTEGRATION:
        case AccountBlockUnblockSource.BLOCK_FROM_PROMOBOX:
        case AccountBlockUnblockSource.BLOCK_FROM_WITHHOLD:
          if (!AddCashierMovements(SessionInfo, _account_blocked.Blocked, SqlTrans))
          {
            return false;
          }

          break;

        case AccountBlockUnblockSource.FROM_ACCOUNT_UPGRADE:
        case AccountBlockUnblockSource.FROM_ACCOUNT_DOWNGRADE:
          Log.Warning(string.Format("Account.cs => ProceedToBlockUnblockAccount() => BlockReasonSource => System level upgrade/downgrade. AccountId: {0} ", _account_blocked.AccountId));
          break;

        default:
          Log.Warning(string.Format("Account.cs => ProceedToBlockUnblockAccount() => BlockReasonSource not defined. AccountId: {0} ", _account_blocked.AccountId));
          break;
      }

      // The caller receives the freshly built CardData rather than Card, although Card already
      // carries the same block fields.
      pCardData = _account_blocked;
      return true;
    }

    public Boolean ProceedToBlockUnblockAccount(CashierSessionInfo SessionInfo, Boolean Blocked, SqlTransaction SqlTrans, out CardData pCardData)
    {
      // Overrides whatever state the constructor chose before the core overload runs.
      this.Blocked = Blocked;
      this.Card.Blocked = Blocked;

      return ProceedToBlockUnblockAccount(SessionInfo, SqlTrans, out pCardData);
    }

    private bool AddCashierMovements(CashierSessionInfo SessionInfo, Boolean Blocked, SqlTransaction SqlTrans)
    {
      // Uses the operation id stored by the current run, so it is meaningful only after the
      // operation insert in ProceedToBlockUnblockAccount.
      return AddCashierMovements(SessionInfo, Blocked, m_operation_id, SqlTrans);
    }

    // PRIVATE FUNCTION TO ADD THE CASHIER MOVEMENT
    private Boolean AddCashierMovements(CashierSessionInfo SessionInfo, Boolean? Blocked, Int64 OperationId, SqlTransaction SqlTrans)
    {
      Bralavia.Enums.CASHIER_MOVEMENT _movement_type;

      // Each call adds one system-level movement, BLOCK_ACCOUNT or UNBLOCK_ACCOUNT, with operation
      // id 0. The three external sources add a second, source-specific movement tied to
      // OperationId, and both are saved together. Blocked is compared with true, so null counts as
      // an unblock.
      CashierMovementsTable _cashier_movements = new CashierMovementsTable(SessionInfo);

      // Add System Level Movement
      _movement_type = GetBlockReasonMovementType(Blocked, AccountBlockUnblockSource.FROM_ACCOUNT_BLOCKUNBLOCK);
      _cashier_movements.Add(0, _movement_type, 0, this.Card.AccountId, this.Card.TrackData);

      // Add block source movement. (when different from from_account_blocKunblock).
      if (BlockReasonSource == AccountBlockUnblockSource.BLOCK_FROM_PROMOBOX
        || BlockReasonSource == AccountBlockUnblockSource.BLOCK_FROM_CASINO_INTEGRATION
        || BlockReasonSource == AccountBlockUnblockSource.BLOCK_FROM_WITHHOLD)
      {
        _movement_type = GetBlockReasonMovementType(Blocked, BlockReasonSource);
        _cashier_movements.Add(OperationId, _movement_type, 0, this.Card.AccountId, this.Card.TrackData);
      }

      // Nothing reaches the database until Save runs in the caller's transaction.
      if (!_cashier_movements.Save(SqlTrans))
      {
        return false;
      }

      return true;
    }

    public Boolean AddCashierMovementsBlacklist(CashierSessionInfo SessionInfo, CASHIER_MOVEMENT Movement, SqlTransaction SqlTrans)
    {
      // When reception is disabled, no movement is written and the call still reports success.
      if (!WELVOLIA.CommonA.Misc.IsReceptionEnabled()) 
      {
        return true;
      }

      CashierMovementsTable _cashier_movements = new CashierMovementsTable(SessionInfo);

      CASHIER_MOVEMENT _movement_type = Movement;
      // The movement uses the caller's type as given and is not tied to an operation (id 0).
      _cashier_movements.Add(0, _movement_type, 0, this.Card.AccountId, this.Card.TrackData);

      if (!_cashier_movements.Save(SqlTrans))
      {
        return false;
      }

      return true;
    }

    // PRIVATE FUNCTION TO SET BLOCK REASON IN THE CARD DATA OBJECT
    private CardData SetCardDataBlockReason(AccountBlockReason PreviousReason)
    {
      // Builds a detached copy holding the new state: the card's target Blocked flag, the
      // description text, and the previous reasons ORed with the reason for the source by
      // GetBlockReasonType.
      CardData _account_data = new CardData();

      _account_data.AccountId = Card.AccountId;
      _account_data.CurrentBalance = Card.CurrentBalance;
      _account_data.Blocked = Card.Blocked;
      _account_data.BlockDescription = this.TextDescription;
      _account_data.BlockReason = GetBlockReasonType(PreviousReason);

      // For C2Go cards, an unlock from an external source with the UNLOCK action does not clear
      // every reason. It removes only CREDIT_LIMIT and CREDIT_LIMIT_WAIT_FOR_XML, plus
      // CASINO_INTEGRATION_ERROR for the casino integration source. If anything other than NONE
      // remains, the account is switched back to blocked with those remaining reasons.
      if (Card.IsCardC2Go)
      {
        if (BlockReasonSource == AccountBlockUnblockSource.BLOCK_FROM_PROMOBOX
            || BlockReasonSource == AccountBlockUnblockSource.BLOCK_FROM_CASINO_INTEGRATION
            || BlockReasonSource == AccountBlockUnblockSource.BLOCK_FROM_WITHHOLD)
        {
          if (!_account_data.Blocked)
          {
            if (m_lock_action == C2GOLockAction.UNLOCK)
            {
              PreviousReason = RemoveBlockReasonC2GO((int)PreviousReason, AccountBlockReason.CREDIT_LIMIT);
              PreviousReason = RemoveBlockReasonC2GO((int)PreviousReason, AccountBlockReason.CREDIT_LIMIT_WAIT_FOR_XML);
              if (BlockReasonSource == AccountBlockUnblockSource.BLOCK_FROM_CASINO_INTEGRATION)
              {
                PreviousReason = RemoveBlockReasonC2GO((int)PreviousReason, AccountBlockReason.CASINO_INTEGRATION_ERROR);
              }
              if (PreviousReason != AccountBlockReason.NONE)
              {
                _account_data.Blocked = true;
              }
              _account_data.BlockReason = PreviousReason;
            }
          }
        }
      }

      // Every unblocked result, including the path for cards that are not C2Go, has its reason
      // reset to NONE, so a plain unblock drops all earlier reasons.
      if (!_account_data.Blocked)
      {
        _account_data.BlockReason = AccountBlockReason.NONE;
      }

      return _account_data;
    }

    private AccountBlockReason RemoveBlockReasonC2GO(Int32 BitMask, AccountBlockReason ItemRemove)
    {
      // Rebuilds the mask without one reason. The raw value is first converted by
      // Accounts.ConvertOldBlockReason, then each enum value found in it, except ItemRemove, is
      // ORed into the result; the result stays NONE when nothing matches.
      int _old_bitMask;
      AccountBlockReason _result = AccountBlockReason.NONE;

      _old_bitMask = Accounts.ConvertOldBlockReason(BitMask);
      foreach (AccountBlockReason _block_bit in Enum.GetValues(typeof(AccountBlockReason)))
      {
        if (Accounts.ExistsBlockReasonInMask(_block_bit, _old_bitMask) && (_block_bit != ItemRemove))
        {
          _result = _result == AccountBlockReason.NONE ? _block_bit : _result | _block_bit;
        }
      }

      return _result;
    }

    // PRIVATE FUNCTION TO SET BLOCK REASON IN THE CARD DATA OBJECT
    private CardData SetCardDataBlockReason(Boolean Blocked)
    {
      // Variant that takes the target flag directly. It sets the reason for the source only when
      // the account is blocked, without merging any previous reasons, and otherwise sets NONE.
      CardData _account_data = new CardData
      {
        AccountId = Card.AccountId,
        CurrentBalance = Card.CurrentBalance,
        Blocked = Blocked,
        BlockDescription = this.TextDescription
      };

      _account_data.BlockReason = _account_data.Blocked ? this.GetBlockReasonType() : AccountBlockReason.NONE;

      return _account_data;
    }

    // PRIVATE FUNCTION TO GET THE TYPE OF BLOCK BASED IN THE TYPE
    private AccountBlockReason GetBlockReasonType(AccountBlockReason PreviousReason = AccountBlockReason.NONE)
    {
      // Maps the source to one reason, using REQUESTED_REVIEW for any unlisted source such as
      // UNBLOCK_FROM_GENERAL_BLACKLIST. It then ORs in GENERAL_BLACKLIST when AddToBlackList is
      // set, and the previous reasons. Example: a PromoBox source with AddToBlackList true and
      // previous WITHHOLD_BLOCK gives WITHHOLD_BLOCK | SPECIAL_BONUS | GENERAL_BLACKLIST.
      AccountBlockReason _account_block_reason;

      switch (BlockReasonSource)
      {
        case AccountBlockUnblockSource.BLOCK_FROM_WITHHOLD:
          _account_block_reason = AccountBlockReason.WITHHOLD_BLOCK;
          break;

        case AccountBlockUnblockSource.BLOCK_FROM_PROMOBOX:
          _account_block_reason = AccountBlockReason.SPECIAL_BONUS;
          break;

        case AccountBlockUnblockSource.BLOCK_FROM_CASINO_INTEGRATION:
          _account_block_reason = AccountBlockReason.CASINO_INTEGRATION_ERROR;
          break;

        case AccountBlockUnblockSource.FROM_ACCOUNT_BLOCKUNBLOCK:
          _account_block_reason = AccountBlockReason.REQUESTED_CUSTOMER;
          break;
        case AccountBlockUnblockSource.FROM_ACCOUNT_UPGRADE:
          _account_block_reason = AccountBlockReason.ACCOUNT_UPGRADE;
          break;
        case AccountBlockUnblockSource.FROM_ACCOUNT_DOWNGRADE:
          _account_block_reason = AccountBlockReason.ACCOUNT_DOWNGRADE;
          break;

        case AccountBlockUnblockSource.BLOCK_FROM_GENERAL_BLACKLIST:
          _account_block_reason = AccountBlockReason.GENERAL_BLACKLIST;
          break;
        case AccountBlockUnblockSource.BLOCK_FROM_CASHDESK_BLACKLIST:
          _account_block_reason = AccountBlockReason.CASHDESK_BLACKLIST;
          break;
        case AccountBlockUnblockSource.BLOCK_FROM_CASINO_BLACKLIST:
          _account_block_reason = AccountBlockReason.CASINO_BLACKLIST;
          break;
        default:
          _account_block_reason = AccountBlockReason.REQUESTED_REVIEW;
          break;
      }

      if (AddToBlackList)
      {
        _account_block_reason |= AccountBlockReason.GENERAL_BLACKLIST;
      }

      if (PreviousReason != AccountBlockReason.NONE)
      {
        _account_block_reason = PreviousReason | _account_block_reason;
      }

      return _account_block_reason;
    }

    // PRIVATE FUNCTION TO GET THE MOVEMENT TYPE BASED IN THE SOURCE
    private Bralavia.Enums.CASHIER_MOVEMENT GetBlockReasonMovementType(Boolean Blocked)
    {
      // Uses the instance's own source.
      return GetBlockReasonMovementType(Blocked, BlockReasonSource);
    }

    private Bralavia.Enums.CASHIER_MOVEMENT GetBlockReasonMovementType(Boolean? Blocked, AccountBlockUnblockSource BlockReasonSource)
    {
      Bralavia.Enums.CASHIER_MOVEMENT _cashier_movement;

      // The BlockReasonSource parameter shadows the property of the same name, so the switch
      // follows the argument; AddCashierMovements relies on this to request the plain account
      // movement. PromoBox and casino integration share the casino integration movements, and
      // Blocked == true treats null as an unblock.
      switch (BlockReasonSource)
      {

        case AccountBlockUnblockSource.BLOCK_FROM_WITHHOLD:
          _cashier_movement = (Blocked == true
                                                    ? CASHIER_MOVEMENT.BLOCK_WITHHOLD : CASHIER_MOVEMENT.UNBLOCK_WITHHOLD);
          break;

        case AccountBlockUnblockSource.BLOCK_FROM_PROMOBOX:
        case AccountBlockUnblockSource.BLOCK_FROM_CASINO_INTEGRATION:
          _cashier_movement = (Blocked == true
                                                    ? CASHIER_MOVEMENT.BLOCK_CASINO_INTEGRATION : CASHIER_MOVEMENT.UNBLOCK_CASINO_INTEGRATION_ERROR);
          break;

        case AccountBlockUnblockSource.FROM_ACCOUNT_BLOCKUNBLOCK:
        case AccountBlockUnblockSource.FROM_ACCOUNT_UPGRADE:
        case AccountBlockUnblockSource.FROM_ACCOUNT_DOWNGRADE:
        case AccountBlockUnblockSource.BLOCK_FROM_GENERAL_BLACKLIST:
        case AccountBlockUnblockSource.UNBLOCK_FROM_GENERAL_BLACKLIST:
        default:
          _cashier_movement = (Blocked == true
                                                    ? CASHIER_MOVEMENT.BLOCK_ACCOUNT : CASHIER_MOVEMENT.UNBLOCK_ACCOUNT);
          break;
      }

      return _cashier_movement;

    }

    #endregion " Private Functions "
  }
}
