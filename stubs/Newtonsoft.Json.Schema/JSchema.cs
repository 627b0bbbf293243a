// Replacement for Newtonsoft.Json.Schema's JSchema (that library is AGPL and is not used): a JSON schema read
// from its text, handing on to NJsonSchema. CountRBusinessLogic imports this namespace; the entry points kept are
// the library's own pair, JSchema.Parse and JToken.IsValid (SchemaExtensions).
using System;

namespace Newtonsoft.Json.Schema
{
  public class JSchema
  {
    private readonly NJsonSchema.JsonSchema m_schema;

    private JSchema(NJsonSchema.JsonSchema Schema)
    {
      m_schema = Schema;
    } // JSchema

    // Reads a schema from its JSON text; a text that is not a schema throws.
    public static JSchema Parse(String Json)
    {
      if (Json == null)
      {
        throw new ArgumentNullException("Json");
      }

      return new JSchema(NJsonSchema.JsonSchema.FromJsonAsync(Json).GetAwaiter().GetResult());
    } // Parse

    internal NJsonSchema.JsonSchema Schema
    {
      get { return m_schema; }
    }
  } // JSchema
}
