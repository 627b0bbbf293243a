/*
 * Lists the nine menus a report can be placed under, numbered from one, so zero matches no member.
 */
namespace WELVOLIA.Common.GenericReport
{
    public enum LocationMenuMultiSite
    {
        SystemMenu = 1,
        TerminalsMenu = 2,
        AuditMenu = 3,
        StatisticsMenu = 4,
        AccountingMenu = 5,
        CustomerMenu = 6,
        MonitorMenu = 7,
        JackpotsMenu = 8,
        SoftwareMenu = 9,
    }
}
