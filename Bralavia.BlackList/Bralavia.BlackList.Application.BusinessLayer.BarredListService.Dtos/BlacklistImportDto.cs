// A blacklist import handed to the barred list service: its settings, the service's name and the
// legacy account functions the service calls back.
using System;
using Bralavia.Accounts.Application.BusinessLayer.CardData.Dtos;

namespace Bralavia.BlackList.Application.BusinessLayer.BarredListService.Dtos
{
  public class BlacklistImportDto
  {
    public BlacklistImportBaseDto BlacklistImport { get; set; }
    public String ServiceName { get; set; }
    public AccountsDelegatesDto AccountsDelegates { get; set; }
  } // BlacklistImportDto
}
