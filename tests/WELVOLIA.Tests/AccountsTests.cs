using System;
using System.Collections.Generic;
using Bralavia.Accounts.Application.BusinessLayer.Accounts;
using WELVOLIA.Common;
using WELVOLIA.Common.AccountMovements;
using WELVOLIA.Common.AccountMovements.Interface;
using Xunit;

namespace WELVOLIA.Tests
{
  // Accounts and customers (issue 4): the PIN rules of an account and the configuration of the
  // account movements that holder data changes write.
  public class AccountsTests
  {
    // The PIN check: a match (as numbers) is OK and resets the failures; a wrong PIN counts one more
    // failure and blocks the account when it reaches the attempts allowed, only when locking is on.
    [Fact]
    public void PinRules_MatchResetsFailures_WrongPinCountsAndBlocksAtTheLimit()
    {
      Int32 _failures;

      Assert.Equal(PinCheckStatus.OK, AccountsBusinessLogic.EvaluatePin("0123", "123", 2, 3, true, out _failures));
      Assert.Equal(0, _failures);

      Assert.Equal(PinCheckStatus.WRONG_PIN, AccountsBusinessLogic.EvaluatePin("1234", "4321", 0, 3, true, out _failures));
      Assert.Equal(1, _failures);

      Assert.Equal(PinCheckStatus.BLOCKED, AccountsBusinessLogic.EvaluatePin("1234", "4321", 2, 3, true, out _failures));
      Assert.Equal(PinCheckStatus.ACCOUNT_BLOCKED, PinCheckStatus.BLOCKED);
      Assert.Equal(3, _failures);

      // Without locking the failures keep counting and the result stays WRONG_PIN.
      Assert.Equal(PinCheckStatus.WRONG_PIN, AccountsBusinessLogic.EvaluatePin("1234", "4321", 5, 3, false, out _failures));
      Assert.Equal(6, _failures);
    }

    // Account block: AC_BLOCK_REASON is an INT whose low eight bits hold the old reasons, so every reason
    // the block/unblock code stores is one bit from bit 8 up and below bit 31; several combine in one
    // mask and each is found again in it (the C2GO unblock removes CREDIT_LIMIT and its XML wait at once).
    [Fact]
    public void BlockReasons_AreSingleBitsAboveTheOldReasons_AndCombine()
    {
      AccountBlockReason _mask;
      Int64 _value;

      foreach (AccountBlockReason _reason in Enum.GetValues(typeof(AccountBlockReason)))
      {
        if (_reason == AccountBlockReason.NONE)
        {
          continue;
        }

        _value = (Int64)_reason;
        Assert.True(_value >= 256 && _value < 2147483648L, _reason.ToString());
        Assert.Equal(0L, _value & (_value - 1));
      }

      _mask = AccountBlockReason.WITHHOLD_BLOCK | AccountBlockReason.CREDIT_LIMIT | AccountBlockReason.GENERAL_BLACKLIST;
      Assert.Equal(AccountBlockReason.CREDIT_LIMIT_WAIT_FOR_XML, _mask & AccountBlockReason.CREDIT_LIMIT_WAIT_FOR_XML);
      Assert.Equal(AccountBlockReason.BLACKLIST, _mask & AccountBlockReason.CASINO_BLACKLIST);
      Assert.Equal(AccountBlockReason.NONE, _mask & AccountBlockReason.SPECIAL_BONUS);
      Assert.Equal(AccountBlockReason.WITHHOLD_BLOCK | AccountBlockReason.BLACKLIST, _mask & ~AccountBlockReason.CREDIT_LIMIT);
    }

    // No PIN stored gives EMPTY; a PIN that is not a number is an ERROR and counts no failure.
    [Fact]
    public void PinRules_NoStoredPinIsEmpty_NonNumericPinIsError()
    {
      Int32 _failures;

      Assert.Equal(PinCheckStatus.EMPTY, AccountsBusinessLogic.EvaluatePin(null, "1234", 1, 3, true, out _failures));
      Assert.Equal(PinCheckStatus.ACCOUNT_NO_PIN, PinCheckStatus.EMPTY);
      Assert.Equal(1, _failures);

      Assert.Equal(PinCheckStatus.ERROR, AccountsBusinessLogic.EvaluatePin("1234", "12a4", 1, 3, true, out _failures));
      Assert.Equal(1, _failures);
    }

    private class ConfigurationDao : IAccountMovementDao
    {
      public Boolean Fail;

      public List<AccountMovementConfigurationDto> GetAccountMovementConfiguration()
      {
        if (Fail)
        {
          throw new InvalidOperationException("no database");
        }

        return new List<AccountMovementConfigurationDto>
        {
          new AccountMovementConfigurationDto { ParamaterName = "Name", GroupDescription = "Holder", Visible = true },
          new AccountMovementConfigurationDto { ParamaterName = "Passport", GroupDescription = "Documents", DocumentId = 21, MovementTypeUpdate = 7, Visible = true },
        };
      }
    }

    // Asked with scanned documents, each Documents row is followed by two hidden ScannedDocs rows
    // (image and expiration date) of the same document; without, the list is the DAO's.
    [Fact]
    public void MovementConfiguration_AddsTwoHiddenScannedRowsAfterEachDocument()
    {
      AccountMovementBusiness _business;
      List<AccountMovementConfigurationDto> _list;

      _business = new AccountMovementBusiness(new ConfigurationDao());

      Assert.Equal(2, _business.GetAccountMovementConfiguration(false).Count);

      _list = _business.GetAccountMovementConfiguration(true);
      Assert.Equal(4, _list.Count);
      Assert.Equal("Passport", _list[1].ParamaterName);
      Assert.Equal("Passport (Image)", _list[2].ParamaterName);
      Assert.Equal("Passport (Expiration Date)", _list[3].ParamaterName);
      Assert.All(_list.GetRange(2, 2), _row =>
      {
        Assert.Equal("ScannedDocs", _row.GroupDescription);
        Assert.False(_row.Visible);
        Assert.Equal(21, _row.DocumentId);
        Assert.Equal(7, _row.MovementTypeUpdate);
      });
    }

    // A failing DAO is logged and gives an empty list, never null.
    [Fact]
    public void MovementConfiguration_DaoErrorGivesAnEmptyList()
    {
      AccountMovementBusiness _business;

      _business = new AccountMovementBusiness(new ConfigurationDao { Fail = true });

      Assert.Empty(_business.GetAccountMovementConfiguration(true));
    }
  }
}
