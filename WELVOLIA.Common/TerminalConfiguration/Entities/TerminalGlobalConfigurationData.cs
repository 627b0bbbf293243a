/*
 * Plain data holder for one terminal settings record, holding its id, name, description and
 * collection type as read from TERMINAL_SETTINGS.
 */
using System.Data.SqlClient;
using Bralavia.Enums.TerminalConfiguration.Entities;

namespace WELVOLIA.Common.TerminalConfiguration.Entities
{
  public class TerminalGlobalConfigurationData 
  {
    public int Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public CollectionType CollectionType { get; set; }
  }
}
