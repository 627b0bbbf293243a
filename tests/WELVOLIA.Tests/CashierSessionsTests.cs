using System;
using Bralavia.Enums;
using WELVOLIA.Common;
using Xunit;

namespace WELVOLIA.Tests
{
  // Cashier sessions (issue 22): the mobile bank of the system users that take notes, whose cashier session their
  // system cashier session reuses, and the banks the cage deposits go to.
  public class CashierSessionsTests
  {
    [Fact]
    public void NoteTakingSystemUsersHaveTheirOwnMobileBankAndOthersNone()
    {
      Boolean _is_mobile_bank_user;
      String _name;

      // The note-taking system users map to their mobile bank type, which maps back to them.
      foreach (GU_USER_TYPE _user_type in new GU_USER_TYPE[] { GU_USER_TYPE.SYS_ACCEPTOR, GU_USER_TYPE.SYS_TITO, GU_USER_TYPE.SYS_PROMOBOX })
      {
        MB_USER_TYPE _mb_type = Cashier.GetMobileBankUserType(_user_type, out _is_mobile_bank_user);
        Assert.True(_is_mobile_bank_user);
        Assert.NotEqual(MB_USER_TYPE.NOT_ASSIGNED, _mb_type);
        Assert.Equal(_user_type, Cashier.GetGUIUserType(_mb_type, out _name));
        Assert.Equal(_user_type.ToString(), _name);
      }

      // A person at the cash desk has no note mobile bank; a cage deposit's player bank belongs to a personal user,
      // and an anonymous bank to none.
      Assert.Equal(MB_USER_TYPE.NOT_ASSIGNED, Cashier.GetMobileBankUserType(GU_USER_TYPE.USER, out _is_mobile_bank_user));
      Assert.False(_is_mobile_bank_user);
      Assert.Equal(GU_USER_TYPE.PERSONAL, Cashier.GetGUIUserType(MB_USER_TYPE.PLAYER, out _name));
      Assert.Equal(GU_USER_TYPE.NOT_ASSIGNED, Cashier.GetGUIUserType(MB_USER_TYPE.ANONYMOUS, out _name));
    }
  } // CashierSessionsTests
}
