/*
 * Declares the error codes and parameter holders used by the undo logic of OperationUndo, with no
 * behaviour beyond default values. UndoError is a numbered result code, InputUndoOperation carries
 * the operation to reverse plus the flags that steer it, and MBInputParams groups amounts and ids
 * that start out zeroed or at -1.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common.MultiPromos;
using WELVOLIA.Common.TITA;
using Bralavia.Auditor;
using System.Collections;
using Bralavia.Enums;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Utilities;
using Bralavia.Constants;
using Bralavia.Buckets.Cashdesk;
using Bralavia.Taxes.Operations;
using Bralavia.Operations.Application.Models;
using Bralavia.Operations.Application.Converter;
using Bralavia.Operations.Application.Interfaces;
using Bralavia.CashierTerminal;
using Bralavia.Operations.Application;
using Bralavia.Domain;

namespace WELVOLIA.Common
{
  public partial class OperationUndo
  {
    #region Enums

    /// <summary>
    /// Each member has an explicit value from 0 to 14, and None is 0, so an unassigned UndoError
    /// field reads as None.
    /// </summary>
    public enum UndoError
    {
      None = 0,
      Unknown = 1,
      NoReversibleOperations = 2,
      InsuficientCash = 3,
      InsuficientBalance = 4,
      InsuficientChips = 5,
      TicketNotValid = 6,
      MBAfterDeposit = 7,
      MBAfterRecharge = 8,
      CanceledPromotions = 9,
      TicketChipsDealerCopyNotValid = 10,
      InsuficientPromoRE = 11,
      InsuficientPromoNR = 12,
      // Named by the tournament undo callers.
      NotEnoughCardBalance = 13,
      NotEnoughTaxProvidersBalance = 14,
    }

    #endregion // Enums

    #region Classes

    /// <summary>
    /// Plain field bag with no validation; anything not given a default here starts at the CLR
    /// default (null, 0 or false).
    /// </summary>
    public class InputUndoOperation
    {
      #region Members

      public OperationCode CodeOperation;
      public CardData CardData;
      public MBCardData MBCardData;
      public Int64 OperationIdForUndo;
      public Int64 OperationIdOfUndo;
      public CashierSessionInfo CashierSessionInfo;
      public Int64 OperationId;
      /// <summary>
      /// These three flags start at true, so a caller has to clear them to skip the undo voucher,
      /// the account movements or the MICO balance update.
      /// </summary>
      public Boolean GenerateVoucherForUndo = true;
      public Boolean GenerateAccountMovements = true;
      public Boolean UpdateBalanceMICO = true;
      /// <summary>
      /// Starts as an empty untyped list, so items can be added without a null check.
      /// </summary>
      public ArrayList VoucherList = new ArrayList();
      public Boolean TransferToTerminalOperation;
      public Boolean UseTodayOpening;
      public Boolean ForceUndoTPV;
      public Boolean IsTicketUndo;
      public Boolean IsCardOperation;
      public BankCardCancelMethod CancelMethod;

      #endregion
    } // InputUndoOperation

    /// <summary>
    /// Holds amounts and ids grouped under the MB_ prefix; the constructor gives every member a
    /// defined starting value.
    /// </summary>
    public class MBInputParams
    {
      public Currency MB_Deposit;
      public Currency MB_CashIn;
      public Currency MB_PendingCash;
      public Currency MB_ShortFallCash;
      public Currency MB_OverCash;
      public Int64 MB_CardId;
      public Int64 MB_CashierSessionId;

      /// <summary>
      /// Amounts start at Currency.Zero() and both ids at -1, so an id the caller never sets stays
      /// at -1 and never equals a real positive id.
      /// </summary>
      public MBInputParams()
      {
        MB_Deposit         = Currency.Zero();
        MB_CashIn          = Currency.Zero();
        MB_PendingCash     = Currency.Zero();
        MB_ShortFallCash   = Currency.Zero();
        MB_OverCash        = Currency.Zero();
        MB_CardId          = -1;
        MB_CashierSessionId = -1;
      }
    } // MBInputParams

    #endregion // Classes
  }
}
