/*
 * Plain data for one application instance: BU_Applications.Add finds or creates the row whose
 * APP_ID equals AppId and copies each property into its matching column.
 */
using System;

namespace Bralavia.Database
{
  public class ApplicationVersionDto
  {
    public String Application { get; set; }
    public String Version { get; set; }
    public String IPAdress { get; set; }
    public String OSUserName { get; set; }
    public String LoginName { get; set; }
    public String Machine { get; set; }
    public String Alias { get; set; }
    public String OSInstalled { get; set; }
    public String NETInstalled { get; set; }
    public Boolean OSCompatible { get; set; }
    public Int64 AppId { get; set; }
  }
}
