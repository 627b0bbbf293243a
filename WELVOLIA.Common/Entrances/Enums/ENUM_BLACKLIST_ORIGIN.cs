/*
 * Numbers six blacklist origins from 1 to 6, so a default 0 matches none; each carries a
 * Description attribute text that can be read through reflection.
 */
namespace WELVOLIA.Common.Entrances.Enums
{
  public enum ENUM_BLACKLIST_ORIGIN
  {
    [System.ComponentModel.Description("Excel")]
    Excel = 1,
    [System.ComponentModel.Description("ONU")]
    ONU = 2,
    [System.ComponentModel.Description("UE")]
    UE = 3,
    [System.ComponentModel.Description("SAT")]
    SAT = 4,
    [System.ComponentModel.Description("SCJ")]
    SCJ = 5,
    [System.ComponentModel.Description("Custom")]
    Custom = 6
  }
}
