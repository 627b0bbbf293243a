/*
 * Plain result struct holding a success flag plus message and label strings, which default to
 * null.
 */
using System;
using System.Xml.Serialization;
using WELVOLIA.Common.GenericReport;

namespace WELVOLIA.Common.Junkets
{
  public struct JunketsResponse
  {
    public Boolean Success;
    public String Message;
    public String Label;
  }
}
