// The code under WELVOLIA.Common writes "PerformanceLog.PerformanceMeter" with only "using Bralavia.Logger;"
// (Cashier, Promotion, TITO/CollectionAudit.cs); this alias makes that name the namespace
// Bralavia.Logger.PerformanceLog everywhere.
global using PerformanceLog = Bralavia.Logger.PerformanceLog;
