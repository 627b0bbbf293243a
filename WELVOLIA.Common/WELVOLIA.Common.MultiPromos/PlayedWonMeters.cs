// PlayedWonMeters: data a play session step of MultiPromos reads or returns.
using System;

namespace WELVOLIA.Common.MultiPromos
{
  public class PlayedWonMeters
  {
  } // PlayedWonMeters
}
