/*
 * Indexes SAS meter groups; IDX_SMG_LAST comes after every other group index.
 */
namespace WELVOLIA.Common
{
  public enum SAS_METERS_GROUPS
  {
    IDX_SMG_NONE = 0,
    IDX_SMG_BILLS = 1,
    IDX_SMG_TICKETS = 2,
    IDX_SMG_METERS_REPORTED = 3,
    IDX_SMG_LAST = 4
  } // SAS_METERS_GROUPS

}
