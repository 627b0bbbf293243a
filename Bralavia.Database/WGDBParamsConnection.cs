/*
 * Plain data that groups a client identifier, two server names and a user name into one set of
 * connection settings.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Logger;
using Bralavia.Constants;
using Bralavia.Utilities;


namespace Bralavia.Database
{
  public class WGDBParamsConnection 
  {
    public Int32 ClientId { get; set; }
    public String Server1 { get; set; }
    public String Server2 { get; set; }
    public String UserName { get; set; }
  }
}
