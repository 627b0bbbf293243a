namespace Bralavia.Drawings.Application.BusinessLayer.Constants.GeneralParams.Draws
{
  // The namespace that the draw factories of 006 name in a using alias (generalParamsDraws) and a using line;
  // nothing of it is used yet.
}
