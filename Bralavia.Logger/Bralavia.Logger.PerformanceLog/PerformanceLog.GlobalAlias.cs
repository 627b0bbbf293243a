// The code under WELVOLIA.Common writes "PerformanceLog.PerformanceMeter" with only "using Bralavia.Logger;"
// (Cashier.2.cs, Promotion.2/4/7.cs, TITO/CollectionAudit.cs); this alias makes that name the namespace
// Bralavia.Logger.PerformanceLog everywhere.
global using PerformanceLog = Bralavia.Logger.PerformanceLog;
