/*
 * Group names; Documents and ScannedDocs match strings the business layer compares.
 */
namespace WELVOLIA.Common.AccountMovements
{
  public enum GroupDescription
  {
    Documents,
    Main,
    ScannedDocs,
    Combo,
    Photo,
    Contact,
    Address,
    Date
  }
}
