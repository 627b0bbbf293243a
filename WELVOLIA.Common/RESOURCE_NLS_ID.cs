using System.Resources;

namespace WELVOLIA.Common
{
  /// <summary>
  /// DISABLED is -1 and NULL is 0xCCCC, outside the custom range from 8000 to 8004.
  /// </summary>
  public enum RESOURCE_NLS_ID
  {
    DISABLED = -1,

    NULL = 0xCCCC,                     // <---> NLS_RESOURCE_ID_NULL

    ENGLISH_CUSTOM_NLS   = 8000,   // Case <  NLS_ID_FACTORY_START && NLS_ID(Value) != 0
    SPANISH_CUSTOM_NLS   = 8001,
    FRENCH_CUSTOM_NLS    = 8002,

    CATALAN_CUSTOM_NLS   = 8003,   // NOT ALLOWED < NLS_ID_FACTORY_START

    PORTUGUESE_CUSTOM_NLS = 8004,  // Case <  NLS_ID_FACTORY_START && NLS_ID(Value) != 0
  }
}
