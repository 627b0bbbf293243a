/*
 * Holds the Windows predefined registry root keys HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER as
 * UIntPtr handle values.
 */
namespace WELVOLIA.Common
{
  using System;

  public static class RegHive
  {
    public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002U);
    public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001U);
  }
}
