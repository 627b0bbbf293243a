// QuerySalesProviderFilter: what the sales-by-provider statistics show: totals, by provider, by terminal, by provider and terminal, with compensation.
namespace Bralavia.Constants.Legacy
{
  public enum QuerySalesProviderFilter
  {
    NONE = 0,
    SHOW_COMPENSATION = 1,
    SHOW_PROVIDER = 2,
    SHOW_PROV_COMPENSATION = 3,
    SHOW_PROV_TERM = 4,
    SHOW_TERMINAL = 5
  } // QuerySalesProviderFilter
}
