// Which identifier of a soft count file row names the machine (numbers of CollectionImport.ImportId).
namespace Bralavia.Constants.Legacy.FileCollection
{
  public enum ImportId
  {
    Stacker = 0,
    Terminal_EGM = 1,
    Floor = 2
  } // ImportId
}
