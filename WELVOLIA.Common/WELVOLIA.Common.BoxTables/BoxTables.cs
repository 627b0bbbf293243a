namespace WELVOLIA.Common.BoxTables
{
  // The namespace that NotifyEDrawingsEntriesActivationFactory.cs names in a using line; nothing of it is used yet.
}
