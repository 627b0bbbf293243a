using System;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  // Handpays (status part): tests and changes of the HANDPAY_STATUS bits a handpay's status holds.
  // The status bits (MASK_STATUS), the authorization bits (MASK_AUTHORIZATION) and the tax bits (MASK_TAX)
  // are separate groups: a change replaces the bits of its group and keeps the others.
  public partial class Handpays
  {
    // True when Status holds every bit of Flag; PENDING (no bit) holds while no status bit is set
    public static Boolean StatusActivated(Int32 Status, HANDPAY_STATUS Flag)
    {
      Int32 _flag;

      _flag = (Int32)Flag;

      if (_flag == (Int32)HANDPAY_STATUS.PENDING)
      {
        return ((Status & (Int32)HANDPAY_STATUS.MASK_STATUS) == 0);
      }

      return ((Status & _flag) == _flag);
    } // StatusActivated

    // Status with NewStatus set in place of the bits of its group
    public static Int32 ChangeStatus(Int32 Status, HANDPAY_STATUS NewStatus)
    {
      Int32 _new;
      Int32 _mask;

      _new = (Int32)NewStatus;
      _mask = GroupMask(_new);

      return (Status & ~_mask) | _new;
    } // ChangeStatus

    // The group of bits a status value belongs to: none of them (PENDING) counts as the status group
    private static Int32 GroupMask(Int32 Value)
    {
      if (Value == 0 || (Value & (Int32)HANDPAY_STATUS.MASK_STATUS) != 0)
      {
        return (Int32)HANDPAY_STATUS.MASK_STATUS;
      }

      if ((Value & (Int32)HANDPAY_STATUS.MASK_AUTHORIZATION) != 0)
      {
        return (Int32)HANDPAY_STATUS.MASK_AUTHORIZATION;
      }

      if ((Value & (Int32)HANDPAY_STATUS.MASK_TAX) != 0)
      {
        return (Int32)HANDPAY_STATUS.MASK_TAX;
      }

      return Value;
    } // GroupMask
  } // Handpays
}
