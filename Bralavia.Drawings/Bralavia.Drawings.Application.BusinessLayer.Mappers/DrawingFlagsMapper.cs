using System;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Mappers.Interfaces;
using Bralavia.Drawings.Application.BusinessLayer.Metadata;

namespace Bralavia.Drawings.Application.BusinessLayer.Mappers
{
  // DrawingFlagsMapper: reads a DRAWING_FLAGS row; a NULL count stays null (a required flag has no
  // excluded count and an excluded flag has no required count).
  public class DrawingFlagsMapper : IDrawingFlagsMapper
  {
    public DrawingFlagsDto Map(IDataRecord Record)
    {
      DrawingFlagsDto _flag;

      _flag = new DrawingFlagsDto();
      _flag.FlagId = Convert.ToInt64(Record[DrawingFlagsColumns.FlagId]);
      _flag.FlagCount = ReadCount(Record, DrawingFlagsColumns.FlagCount);
      _flag.FlagCountExcluded = ReadCount(Record, DrawingFlagsColumns.FlagCountExcluded);
      _flag.FlagCountSpend = ReadCount(Record, DrawingFlagsColumns.FlagCountSpend);
      _flag.FlagCountAssign = ReadCount(Record, DrawingFlagsColumns.FlagCountAssign);
      _flag.FlagPurposeType = Record[DrawingFlagsColumns.FlagPurposeType] == DBNull.Value ? 0 : Convert.ToInt32(Record[DrawingFlagsColumns.FlagPurposeType]);

      return _flag;
    } // Map

    private static int? ReadCount(IDataRecord Record, string Column)
    {
      Object _value;

      _value = Record[Column];
      if (_value == null || _value == DBNull.Value)
      {
        return null;
      }

      return Convert.ToInt32(_value);
    } // ReadCount
  } // DrawingFlagsMapper
}
