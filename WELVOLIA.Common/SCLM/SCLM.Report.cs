/*
 * Top-level report (numeroContrato, a CodSHA array and F18Data) round-tripped through
 * Newtonsoft.Json with default settings, so JSON names match the declared property names.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.Xml.Serialization;

namespace WELVOLIA.Common.SCLM
{
    [Serializable]
    public class SCLM
    {
        public string numeroContrato { get; set; }

        public Entities.CodSHA[] codigoSHA { get; set; }
        public Entities.F18Data f18Data { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static SCLM Deserialize(string value)
        {
            return JsonConvert.DeserializeObject<SCLM>(value);
        }

        public byte[] GetBytes()
        {
            // Encoding.ASCII turns each non-ASCII character into '?', so ñ becomes 0x3F.
            return System.Text.Encoding.ASCII.GetBytes(Serialize());
        }
    }
}
