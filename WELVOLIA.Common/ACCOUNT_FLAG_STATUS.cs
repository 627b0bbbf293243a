namespace WELVOLIA.Common
{
  /// <summary> Account flag status </summary>
  public enum ACCOUNT_FLAG_STATUS
  {
    /// <summary> Account flag is active </summary>
    ACTIVE = 0,
    /// <summary> Account flag is not active </summary>
    NO_ACTIVE = 1,  
    /// <summary> Account flag is expired </summary>
    EXPIRED = 2,      
    /// <summary> Account flag has been cancelled </summary>
    CANCELLED = 3,      
    /// <summary> Account flag has been used </summary>
    SPENT = 4,  
  }     
}
