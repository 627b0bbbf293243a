using System;

namespace Bralavia.Vouchers.Application
{
  // Tournament data a gaming table tournament voucher prints: name, start, admission and rebuy amounts, header and footer.
  public class GamingTablesTournamentsConfig
  {
    public decimal AdmissionAmount { get; set; }
    public string Footer { get; set; }
    public string Header { get; set; }
    public decimal RebuyAmount { get; set; }
    public string TournamentName { get; set; }
    public DateTime TournamentStartDate { get; set; }
  } // GamingTablesTournamentsConfig
}
