/*
 * Renders 'E' and 'T' frames as readable text by splitting their bytes into fixed-length fields
 * whose order, labels, abbreviations and lengths come from the layouts that EFrame and TFrame
 * build. The public methods pick a layout from the first byte and walk its fields in order while
 * advancing a running offset. Each slice is formatted as ASCII, or as hexadecimal or binary
 * through ToBase16 and ToBase02. A frame of any other type is shown only as a hex dump. Layouts
 * are rebuilt on every call, so calls share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Bralavia.Database
{
    public class PeruFrameViewer
    {
        #region "E trama"
        /// <summary>
        /// Layout of an 'E' frame: the header fields sum to 32 bytes and the fields after HeaderEnd
        /// to 60 bytes, so a complete frame is 92 bytes.
        /// </summary>
        private static PeruFrameItemList EFrame()
        {
            PeruFrameItemList _o_pfi_list = new PeruFrameItemList();

            _o_pfi_list.Add(new PeruFrameItem("Cabecera", "E", 1));
            _o_pfi_list.Add(new PeruFrameItem("Check de Redundancia Cíclica", "CRC", 2));
            _o_pfi_list.Add(new PeruFrameItem("Registro de Sala DGJCMT", "RSDGJCMT", 9));
            _o_pfi_list.Add(new PeruFrameItem("Registro Máquina DGJCMT", "RMT", 8));
            _o_pfi_list.Add(new PeruFrameItem("FECHA", 12));
            _o_pfi_list.HeaderEnd();

            _o_pfi_list.Add(new PeruFrameItem("ID Moneda (1=soles, 2=dólares)", 1));
            _o_pfi_list.Add(new PeruFrameItem("Denominación", "D", 4));
            _o_pfi_list.Add(new PeruFrameItem("COIN IN FINAL", "CIF", 10));
            _o_pfi_list.Add(new PeruFrameItem("COIN OUT FINAL", "COF", 10));
            _o_pfi_list.Add(new PeruFrameItem("PMA FINAL", "PMF", 10));
            _o_pfi_list.Add(new PeruFrameItem("OTRO CONTADOR FINAL", "OPF", 10));
            _o_pfi_list.Add(new PeruFrameItem("TIPO DE CAMBIO", "TC", 5));
            _o_pfi_list.Add(new PeruFrameItem("Reserva 1", 10));

            return _o_pfi_list;
        }
        #endregion

        #region "T trama"
        /// <summary>
        /// Layout of a 'T' frame: 44 header bytes, which are the 'E' header fields plus a 12-byte
        /// collector field, followed by ten one-byte event flags, for 54 bytes in all.
        /// </summary>
        private static PeruFrameItemList TFrame()
        {
            PeruFrameItemList _o_pfi_list = new PeruFrameItemList();

            _o_pfi_list.Add(new PeruFrameItem("Cabecera", "T", 1));
            _o_pfi_list.Add(new PeruFrameItem("Check de Redundancia Cíclica", "CRC", 2));
            _o_pfi_list.Add(new PeruFrameItem("Registro de Sala DGJCMT", "RSDGJCMT", 9));
            _o_pfi_list.Add(new PeruFrameItem("Registro Máquina DGJCMT", "RMT", 8));
            _o_pfi_list.Add(new PeruFrameItem("ID Colector", 12));
            _o_pfi_list.Add(new PeruFrameItem("FECHA", 12));
            _o_pfi_list.HeaderEnd();
            
            _o_pfi_list.Add(new PeruFrameItem("Pérdida Comunicación entre Colector y Máquina", 1));
            _o_pfi_list.Add(new PeruFrameItem("Pérdida Comunicación entre Colector y Sala", 1));
            _o_pfi_list.Add(new PeruFrameItem("Restauración por cortes de energía", 1));
            _o_pfi_list.Add(new PeruFrameItem("Error en Máquina por Batería Baja en RAM", 1));
            _o_pfi_list.Add(new PeruFrameItem("Apertura de Puerta de Caja Lógica", 1));
            _o_pfi_list.Add(new PeruFrameItem("Falla de Memoria del Colector", 1));
            _o_pfi_list.Add(new PeruFrameItem("Falla de la RAM de la Máquina", 1));
            _o_pfi_list.Add(new PeruFrameItem("Meters Reset / RAM Clear", 1));
            _o_pfi_list.Add(new PeruFrameItem("Meters Rollover", 1));
            _o_pfi_list.Add(new PeruFrameItem("Reserva 2", 1));

            return _o_pfi_list;
        }
        #endregion

        #region "Private Functions"
        /// <summary>
        /// Formats Count bytes from Start as uppercase hex pairs separated by spaces; for example,
        /// { 0x4A, 0x2F } gives "4A 2F".
        /// </summary>
        private static string ToBase16(Byte[] Item, Int32 Start, Int32 Count)
        {
            return BitConverter.ToString(Item, Start, Count).Replace("-"," ");
        }

        /// <summary>
        /// Expands each hex digit from ToBase16 into its four-bit pattern and groups the bits by
        /// byte; for example, 0x4A gives "01001010".
        /// </summary>
        private static String ToBase02(Byte[] Item, Int32 Start, Int32 Count)
        {
            String _s_Data;
            String[] _o_hexa = {"0000","0001","0010","0011","0100","0101","0110","0111",
                               "1000","1001","1010","1011","1100","1101","1110","1111"};

            _s_Data = ToBase16(Item, Start, Count);

            Byte[] bytes = Encoding.ASCII.GetBytes(_s_Data.Replace(" ", ""));
            Byte[] _0 = Encoding.ASCII.GetBytes("0");
            Byte[] _A = Encoding.ASCII.GetBytes("A");
            Byte _byte_0 = _0[0];
            Byte _byte_A = _A[0];
            StringBuilder _o_sb = new StringBuilder();
            Int32 _idx_count = 0;
            foreach (Byte b in bytes)
            {
                Int32 _idx;
                // A digit character passes only this first test and a letter passes only the
                // second, so each hex digit appends exactly one nibble; for 'A', this test gives
                // 17 and fails.
                _idx = b - _byte_0;
                if (_idx >= 0 && _idx < 10)
                {
                    _o_sb.Append(_o_hexa[_idx]);
                    _idx_count++;
                }
                _idx = b - _byte_A + 10;
                if (_idx >= 10 && _idx < 16)
                {
                    _o_sb.Append(_o_hexa[_idx]);
                    _idx_count++;
                }
                // A separator follows every second nibble, that is, each whole byte; TrimEnd then
                // removes the separator after the last byte.
                if (_idx_count % 2 == 0)
                {
                    _o_sb.Append(" ");
                }
            }

            return _o_sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Returns the bytes that follow the layout's header, for example 60 bytes of a 92-byte 'E'
        /// frame. It returns an empty array when the type byte is unknown or when the frame is
        /// shorter than HeaderLength.
        /// </summary>
        private static Byte[] Data(Byte[] Frame)
        {
            PeruFrameItemList _o_list;

            if (Frame[0] == (Byte)'E')
            {
                _o_list = EFrame();
            }
            else if (Frame[0] == (Byte)'T')
            {
                _o_list = TFrame();
            }
            else
            {
                return new Byte[0];
            }

            if (Frame.Length < _o_list.HeaderLength)
            {
                return new Byte[0];
            }

            Byte[] _b_data = new Byte[Frame.Length - _o_list.HeaderLength];
            Array.Copy(Frame, (Int32)_o_list.HeaderLength, _b_data, 0, (Int32)_b_data.Length);

            return _b_data;
        }
        #endregion

        #region "Public Functions"
        /// <summary>
        /// Builds one text line per layout field, with padded columns for the label, abbreviation,
        /// length and ASCII value, optionally followed by hex and binary views. The frame must be
        /// non-empty and at least as long as all the layout's fields together, because each slice
        /// is read at a fixed offset. Bytes beyond the layout are not shown.
        /// </summary>
        public static String ToString(Byte[] Frame, Boolean Hexadecimal, Boolean Binary)
        {
            PeruFrameItemList _o_list;
            StringBuilder     _o_text;
            _o_text = new StringBuilder();

            if (Frame[0] == (Byte)'E')
            {
                _o_list = EFrame();
            }
            else if (Frame[0] == (Byte)'T')
            {
                _o_list = TFrame();
            }
            else
            {
                _o_text.AppendLine(ToBase16(Frame, 0, Frame.Length));

                return _o_text.ToString();
            }

            Int32 _start = 0;

            foreach (PeruFrameItem _o_item in _o_list)
            {
                String _s_Data;
                String _s_RAW;
                String _s_ASC;

                _s_Data = Encoding.ASCII.GetString(Frame, _start, _o_item.m_longitud);
                _s_RAW = ToBase16(Frame, _start, _o_item.m_longitud);
                _s_ASC = ToBase02(Frame, _start, _o_item.m_longitud);

                // The offset advances by the field's length so that the next field starts right
                // after this one, which means the layout order fixes every field's position.
                _start += (Int32)_o_item.m_longitud;

                // The checksum bytes are binary rather than text, so their hex digits replace the
                // ASCII rendering.
                if (_o_item.m_abreviatura == "CRC")
                {
                    _s_Data = "[" + _s_RAW.Replace(" ", "") + "]";
                }

                _o_text.Append(_o_item.m_contenido.PadRight(50, ' ') + " " + _o_item.m_abreviatura.PadRight(10, ' ') + " L" + _o_item.m_longitud.ToString("00") + "     " + _s_Data.PadRight(12));
                if (Hexadecimal)
                {
                    _o_text.Append(" [Hexa: " + _s_RAW.Replace(" ", "").PadRight(24) + "]");
                }

                if (Binary)
                {
                    _o_text.Append(" [Bin: " + _s_ASC + "]");
                }
                _o_text.AppendLine();
            }

            return _o_text.ToString();
        }

        /// <summary>
        /// Returns the same field values as ToString, one string per layout field in layout order,
        /// without labels or the hex and binary views. An unknown frame type yields a single
        /// hex-dump entry.
        /// </summary>
        public static List<String> ToStringArray(Byte[] Frame)
        {
            PeruFrameItemList _o_list;
            List<String>      _o_data;
            
            _o_data = new List<string>();

            if (Frame[0] == (Byte)'E')
            {
                _o_list = EFrame();
            }
            else if (Frame[0] == (Byte)'T')
            {
                _o_list = TFrame();
            }
            else
            {
                _o_data.Add(ToBase16(Frame, 0, Frame.Length));

                return _o_data;
            }

            Int32 _start = 0;

            foreach (PeruFrameItem _o_item in _o_list)
            {
                String _s_Data;
                String _s_RAW;

                _s_Data = Encoding.ASCII.GetString(Frame, _start, _o_item.m_longitud);
                _s_RAW = ToBase16(Frame, _start, _o_item.m_longitud);

                _start += (Int32)_o_item.m_longitud;

                if (_o_item.m_abreviatura == "CRC")
                {
                    _s_Data = "[" + _s_RAW.Replace(" ", "") + "]";
                }

                _o_data.Add(_s_Data);
            }

            return _o_data;
        }
        #endregion
    }
}
