using System;

namespace Bralavia.Database
{
  // One field of a Peru report frame: its label, short name and length in bytes.
  class PeruFrameItem
  {
    internal String m_contenido;
    internal String m_abreviatura;
    internal Int32 m_longitud;

    internal PeruFrameItem(String Contenido, String Abreviatura, Int32 Longitud)
    {
      m_contenido = Contenido;
      m_abreviatura = Abreviatura;
      m_longitud = Longitud;
    } // PeruFrameItem
    internal PeruFrameItem(String Contenido, Int32 Longitud)
    {
      m_contenido = Contenido;
      m_abreviatura = "";
      m_longitud = Longitud;
    } // PeruFrameItem
  } // PeruFrameItem
}
