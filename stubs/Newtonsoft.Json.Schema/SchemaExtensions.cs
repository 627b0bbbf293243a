// Replacement for Newtonsoft.Json.Schema's SchemaExtensions: validation of a JSON token against a JSchema,
// handing on to NJsonSchema's validator.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using NJsonSchema.Validation;

namespace Newtonsoft.Json.Schema
{
  public static class SchemaExtensions
  {
    // True when the token meets the schema.
    public static Boolean IsValid(this JToken Source, JSchema Schema)
    {
      ICollection<ValidationError> _errors;

      if (Schema == null)
      {
        throw new ArgumentNullException("Schema");
      }

      _errors = new JsonSchemaValidator().Validate(Source, Schema.Schema);

      return _errors.Count == 0;
    } // IsValid
  } // SchemaExtensions
}
