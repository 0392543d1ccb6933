/*
 * Stand-in for the published client's typed variable: a value with the engine's type name for it.
 * A value of no simple type is sent as JSON text.
 */
using System;
using System.Text.Json;

namespace Camunda.Api.Client
{
    public class VariableValue
    {
        public object Value { get; set; }
        public string Type { get; set; }

        public static VariableValue FromObject(object value)
        {
            var type = value switch
            {
                null => "Null",
                string or char => "String",
                bool => "Boolean",
                short => "Short",
                int => "Integer",
                long => "Long",
                float or double or decimal => "Double",
                DateTime => "Date",
                _ => "Json"
            };
            return new VariableValue
            {
                Type = type,
                Value = type switch
                {
                    "String" => value.ToString(),
                    "Date" => ((DateTime)value).ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'+0000'"),
                    "Json" => JsonSerializer.Serialize(value),
                    _ => value
                }
            };
        }
    }
}
