// Settings of one blacklist import: the log file, the file to import and the kind of list.
using System;

namespace Bralavia.BlackList.Application.BusinessLayer.BarredListService.Dtos
{
  public class BlacklistImportBaseDto
  {
    public String LogFile { get; set; }
    public String PathFile { get; set; }
    public Int32 TypeList { get; set; }
  } // BlacklistImportBaseDto
}
