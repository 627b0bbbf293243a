/*
 * Round-trips a player request: ToXml writes it, and LoadXml reads it back.
 */
using System.Xml;

namespace WELVOLIA.Common
{
  public interface IPlayerRequestXml
  {
    string ToXml();

    void LoadXml(XmlReader Xml);
  }
}
