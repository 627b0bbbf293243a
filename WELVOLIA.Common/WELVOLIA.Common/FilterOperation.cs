using System;

namespace WELVOLIA.Common
{
  // FilterOperation: the value every promotion and draw filter (birthday, age, created account) takes
  // when it is not set; it compares with each of those filter enums.
  public static class FilterOperation
  {
    public const Int32 None = 0;
  } // FilterOperation
}
