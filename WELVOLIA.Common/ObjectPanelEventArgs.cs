/*
 * Carries one arbitrary object, given at construction and exposed read-only, as the payload of a
 * panel event.
 */
using System;

namespace WELVOLIA.Common
{
  public class ObjectPanelEventArgs : EventArgs
  {
    private Object m_object_panel;
    public ObjectPanelEventArgs(Object ObjectPanel)
    {
      m_object_panel = ObjectPanel;
    }

    public Object ObjectPanel
    {
      get
      {
        return m_object_panel;
      }
    }
  }
}
