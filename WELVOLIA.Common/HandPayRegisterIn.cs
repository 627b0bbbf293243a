/*
 * Carries the registration date and WORK_ME_HOW value that Register copies into its parameters,
 * with a factory that fills both.
 */
using System;
using WELVOLIA.Common.Entrances.Entities;

namespace WELVOLIA.Common
{
  public class HandPayRegisterIn
  {
    public DateTime Register { get; set; }
    public WORK_ME_HOW WorkMeHow { get; set; }
  }

  public class HandPayRegisterInFactory
  {
    public static HandPayRegisterIn Create(DateTime register, WORK_ME_HOW WorkMeHow)
    {
      HandPayRegisterIn _registerIn = new HandPayRegisterIn
      {
        Register = register,
        WorkMeHow = WorkMeHow
      };

      return _registerIn;
    }
  }
}
