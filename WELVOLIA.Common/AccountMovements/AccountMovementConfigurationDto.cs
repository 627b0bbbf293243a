/*
 * Plain data holder for one account-movement configuration row, filled by the DAO from
 * stored-procedure columns; DocumentId is nullable and every string field may be null.
 */
namespace WELVOLIA.Common.AccountMovements
{
  public class AccountMovementConfigurationDto
  {
    public string ParamaterName { get; set; }
    public string Nls { get; set; }
    public string NlsConcat { get; set; }
    public int MovementTypeCreate { get; set; }
    public int MovementTypeUpdate { get; set; }
    public bool Visible { get; set; }
    public string GroupDescription { get; set; }
    public int? DocumentId { get; set; }
    public string StaticName { get; set; }
    public string CashierControlName { get; set; }
    public string GuiControlName { get; set; }
  }
}
