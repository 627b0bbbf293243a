/*
 * Kinds of identifier for imports: stacker, EGM base name or EGM floor id, numbered from 0.
 */
namespace WELVOLIA.Common.CollectionImport
{
  public enum ImportId
  {
    StackerId  = 0,
    EGMBaseName= 1,
    EGMFloorId = 2,
  }
}
