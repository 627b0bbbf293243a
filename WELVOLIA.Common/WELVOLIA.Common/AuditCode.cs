// AuditCode: the audit codes (GUI_AUDIT.GA_AUDIT_CODE) the code names; 4 is the login/logout code the
// activity queries of OperationsScheduleService single out.
namespace WELVOLIA.Common
{
  public enum AuditCode
  {
    LOGIN = 4
  } // AuditCode
}
