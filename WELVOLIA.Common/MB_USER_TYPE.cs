namespace WELVOLIA.Common
{
  public enum MB_USER_TYPE
  {
    /// <summary>
    /// NOT_ASSIGNED is -1, so zero already means anonymous.
    /// </summary>
    NOT_ASSIGNED = -1,
    ANONYMOUS    = 0 ,
    PERSONAL     = 1 ,
    SYS_ACCEPTOR = 2 ,
    SYS_PROMOBOX = 3 ,
    SYS_TITO     = 4 ,
    // The system user (SofCountData: the mobile bank of a soft count deposit made by no acceptor or TITO user)
    SYS_SYSTEM   = 5 ,
    // Cage_gui (the mobile bank a cage cash deposit goes to): numbered in order, nothing gives their numbers
    PLAYER       = 6 ,
    GAMING_HALL  = 7 ,
    SYS_CASHIER  = 8 ,
  }
}
