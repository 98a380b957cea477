/*
 * Serializes doubles for System.Text.Json so that NaN and the infinities round-trip as strings,
 * while finite values stay plain JSON numbers.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CsVideoRx
{
    /// <summary>
    /// Writes NaN and the infinities, which JSON numbers cannot hold, as the strings "NaN", "Infinity", "-Infinity".
    /// </summary>
    public class DoubleConverter : JsonConverter<double>
    {
        public override double Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A string token is parsed with the invariant culture, so the text Write produces
            // comes back as the same double; any other token must be a JSON number.
            return reader.TokenType == JsonTokenType.String ? double.Parse(reader.GetString(), CultureInfo.InvariantCulture) : reader.GetDouble();
        }

        public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                // The invariant culture keeps the text the same under every current culture,
                // matching the parse in Read.
                writer.WriteStringValue(value.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                writer.WriteNumberValue(value);
            }
        }
    }
}
