namespace WELVOLIA.Common
{
  // ValidationNumberType: how a ticket came into a collection, as Cage_gui compares it with the TYPE column
  // of the collection's detail query (0 for ticket rows); MANUAL is 0 so that those rows read as entered by hand.
  public enum ValidationNumberType
  {
    MANUAL = 0
  } // ValidationNumberType
}
