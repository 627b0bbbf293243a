using System;

namespace Bralavia.Database
{
  // The state of the multisite link as WGDB reads it from WWP_STATUS (the row WWP_TYPE = 1).
  public class WWP_Stats
  {
    public Int32 type;
    public Int32 status;
    public DateTime date_status_changed;
    public String last_address;
    public Int64 sent_bytes;
    public Int64 sent_msg;
    public Int64 rcv_bytes;
    public Int64 rcv_msg;
    public DateTime date_last_sent_msg;
    public DateTime date_last_rcv_msg;
  } // WWP_Stats
}
