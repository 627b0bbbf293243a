// Cashier, part: which mobile bank type a GUI user type owns and back (the system users that take notes have one,
// whose cashier session their system session reuses; the cage deposits go to the banks of their own users).
using System;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    /// <summary>
    /// The mobile bank type of a system user that takes notes; NOT_ASSIGNED, and false, for any other user.
    /// </summary>
    public static MB_USER_TYPE GetMobileBankUserType(GU_USER_TYPE UserType, out Boolean IsMobileBankUser)
    {
      IsMobileBankUser = true;

      switch (UserType)
      {
        case GU_USER_TYPE.SYS_ACCEPTOR:
          return MB_USER_TYPE.SYS_ACCEPTOR;

        case GU_USER_TYPE.SYS_TITO:
          return MB_USER_TYPE.SYS_TITO;

        case GU_USER_TYPE.SYS_PROMOBOX:
          return MB_USER_TYPE.SYS_PROMOBOX;

        default:
          IsMobileBankUser = false;

          return MB_USER_TYPE.NOT_ASSIGNED;
      }
    } // GetMobileBankUserType

    /// <summary>
    /// The GUI user type that owns a mobile bank of this type (the inverse of GetMobileBankUserType and of the
    /// mappings of SofCountData and Cage_gui), with its name; NOT_ASSIGNED when no user owns such a bank.
    /// </summary>
    public static GU_USER_TYPE GetGUIUserType(MB_USER_TYPE MobileBankType, out String UserTypeName)
    {
      GU_USER_TYPE _user_type;

      switch (MobileBankType)
      {
        case MB_USER_TYPE.SYS_ACCEPTOR:
          _user_type = GU_USER_TYPE.SYS_ACCEPTOR;
          break;

        case MB_USER_TYPE.SYS_TITO:
          _user_type = GU_USER_TYPE.SYS_TITO;
          break;

        case MB_USER_TYPE.SYS_PROMOBOX:
          _user_type = GU_USER_TYPE.SYS_PROMOBOX;
          break;

        case MB_USER_TYPE.SYS_SYSTEM:
          _user_type = GU_USER_TYPE.SYS_SYSTEM;
          break;

        case MB_USER_TYPE.PLAYER:
          _user_type = GU_USER_TYPE.PERSONAL;
          break;

        case MB_USER_TYPE.GAMING_HALL:
          _user_type = GU_USER_TYPE.GAMING_HALL;
          break;

        case MB_USER_TYPE.SYS_CASHIER:
          _user_type = GU_USER_TYPE.SYS_CASHIER;
          break;

        default:
          _user_type = GU_USER_TYPE.NOT_ASSIGNED;
          break;
      }

      UserTypeName = _user_type.ToString();

      return _user_type;
    } // GetGUIUserType
  } // Cashier
}
