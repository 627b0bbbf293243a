/*
 * Base for domain entities: the constructor sets Id to BaseConstants.Id, which is -1, and IsNew
 * stays true until Id is given any other value, such as a stored key.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.Domain
{
  public abstract class BaseEntity
  {
    internal List<Object> m_data;

    public Boolean IsNew
    {
      get
      {
        return (this.Id == BaseConstants.Id);
      }
    }

    public Int64 Id { get; set; }

    protected BaseEntity()
    {
      this.Id = BaseConstants.Id;
    }

    /// <summary>
    ///   Constants used throughout the module
    /// </summary>
    public struct BaseConstants
    {
      internal const Int64 Id = -1;
      internal const Int32 Int = 0;
      internal const Decimal Decimal = 0;
      internal const String Text = "";
    }
  }
}
