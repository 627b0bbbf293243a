/*
 * A list type for alarm records, whose factory method returns a new, empty list.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class AlarmList:List<Bralavia.Database.Alarm>
  {
    public static AlarmList Create(Bralavia.Constants.Legacy.AlarmSourceCode AlarmSource)
    {
      AlarmList _list = new AlarmList();

      return _list;
    }
  }
}
