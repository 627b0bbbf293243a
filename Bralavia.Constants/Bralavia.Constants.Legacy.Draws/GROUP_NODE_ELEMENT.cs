// GROUP_NODE_ELEMENT: the kind of a node of the terminal groups tree. The numbers of the 005 copy
// (005 Groups.cs) are kept under the newer names of the same nodes; the nodes it lacks follow in order.
namespace Bralavia.Constants.Legacy.Draws
{
  public enum GROUP_NODE_ELEMENT
  {
    Unknown = 0,
    Providers = 1,
    Provider = 2,
    PROVIDER = 2,
    ShowByZones = 3,
    Zone = 4,
    Area = 5,
    AREA = 5,
    AllBanks = 6,
    GroupsNode = 7,
    GROUP = 8,
    All = 9,
    GROUP_ALL = 9,
    ShowByWareHouses = 10,
    WareHouses = 11,
    Terminal = 20,
    TERMINAL = 20,
    RootGamingHall = 25,
    GamingHalls = 26,
    Bank = 30,
    BanksSelected = 31,
    AllOtherBanks = 32,
    ExtendedEgms = 33,
    GamingTable = 34,
    GamingTablesType = 35,
    RootEgm = 36,
    RootExtendedEgm = 37,
    RootGamingTables = 38,
    RootGamingTablesType = 39,
    RootGroups = 40,
  } // GROUP_NODE_ELEMENT
}
