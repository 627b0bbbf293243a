namespace Bralavia.Constants.Legacy.CreditLines
{
  // StatusDefinition: state of a credit line (CREDIT_LINES.CL_STATUS). Moved from
  // 005_WELVOLIACommon/src/CreditLines/CreditLineStatusDefinitions.cs with its numbers; Pending is the
  // name the newer code gives PendingApproval.
  public enum StatusDefinition
  {
    None = 0,
    PendingApproval = 1,
    Approved = 2,
    NotApproved = 3,
    Suspended = 4,
    Expired = 5,
    // Not a real status: a filter value for database queries, never stored against a credit line
    All = 99,

    Pending = PendingApproval
  } // StatusDefinition
}
