/*
 * Receives an XML string together with its listener and client objects.
 */
using System;

namespace WELVOLIA.Common
{
  public interface IXmlSink
  {
    void Process(Object Listener, Object Client, String Xml);
  }
}
