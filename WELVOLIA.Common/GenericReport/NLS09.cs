/*
 * An abstract base with a settable Label, and an empty subclass of it.
 */
using System;

namespace WELVOLIA.Common.GenericReport
{
  public abstract class NLS
  {
    public String Label { get; set; }
  }

  public class NLS09 : NLS
  {
  }
}
