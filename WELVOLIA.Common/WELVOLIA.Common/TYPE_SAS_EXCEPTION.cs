// TYPE_SAS_EXCEPTION: the SAS exception codes of a terminal that the change stacker names (the code is in the name).
namespace WELVOLIA.Common
{
  public enum TYPE_SAS_EXCEPTION
  {
    C_0x001B_CARDBOX_REMOVED = 0x001B,
    C_0x001C_CARDBOX_INSTALLED = 0x001C
  } // TYPE_SAS_EXCEPTION
}
