namespace Bralavia.Database
{
  // The isolation of a DB_TRX opened for a scope: a snapshot (the default) or read committed.
  public enum SNAPSHOT_SCOPE_TRX
  {
    SNAPSHOT = 0,
    READ_COMMITTED = 1,
  }
}
