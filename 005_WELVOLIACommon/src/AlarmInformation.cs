/*
 * A value type with four public fields describing an alarm's source; a default instance has null
 * strings and zero numbers.
 */
namespace WELVOLIA.Common
{
  public struct AlarmInformation
  {
    public long al_source_id;
    public string al_source_name;
    public string al_alarm_description;
    public int al_source_code;
  }
}
