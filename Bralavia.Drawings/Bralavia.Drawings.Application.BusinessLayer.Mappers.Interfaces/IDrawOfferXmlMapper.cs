using System;
using System.Collections.Generic;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace Bralavia.Drawings.Application.BusinessLayer.Mappers.Interfaces
{
  // IDrawOfferXmlMapper: turns a promotion's draw offer XML into its list of offers.
  public interface IDrawOfferXmlMapper
  {
    IList<DrawOfferDto> MapDrawOfferListFromXml(String Xml);
  } // IDrawOfferXmlMapper
}
