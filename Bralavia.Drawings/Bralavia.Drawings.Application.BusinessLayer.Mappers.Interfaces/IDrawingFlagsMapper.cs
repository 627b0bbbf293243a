using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace Bralavia.Drawings.Application.BusinessLayer.Mappers.Interfaces
{
  // IDrawingFlagsMapper: turns a DRAWING_FLAGS row into the flag the draw engine works with.
  public interface IDrawingFlagsMapper
  {
    DrawingFlagsDto Map(IDataRecord Record);
  } // IDrawingFlagsMapper
}
