namespace WELVOLIA.Common
{
  // CageMeter.TYPE_BILLETE: where a ticket of a money collection stands (NEW_COLLECTION detail row type), as
  // Cage_gui sets it: entered by hand or already in the vault; numbered in order.
  public static class CageMeter
  {
    public enum TYPE_BILLETE
    {
      INTRODUCIDOS_MANUALMENTE = 0,
      EN_BOVEDA = 1
    } // TYPE_BILLETE
  } // CageMeter
}
