using System;
using System.Collections.Generic;

namespace Bralavia.Database
{
  // The fields of a Peru report frame in order; HeaderEnd marks where the header ends.
  class PeruFrameItemList : List<PeruFrameItem>
  {
    private Int32 m_header_length;
    public void HeaderEnd()
    {
      m_header_length = 0;
      foreach (PeruFrameItem _item in this)
      {
        m_header_length += _item.m_longitud;
      }
    }
    public Int32 HeaderLength
    {
      get
      {
        return m_header_length;
      }
    }

  } // PeruFrameItemList
}
