namespace WELVOLIA.Common.BoxTables
{
  // The namespace that 006's DrawingFactory/NotifyEDrawingsEntriesActivationFactory.cs names in a using line; nothing of it is used yet.
}
