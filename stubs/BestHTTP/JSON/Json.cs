// Stand-in for BestHTTP's JSON reader and writer, handed on to System.Text.Json.
using System.IO;
using System.Text;
using System.Text.Json;

namespace BestHTTP.JSON
{
    public static partial class Json
    {
        /// <summary>
        /// Text that is not JSON gives a null token, which the containers reject with their own messages.
        /// </summary>
        public static Token Decode(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return Token.Null;
            try
            {
                using var document = JsonDocument.Parse(json);
                return Read(document.RootElement);
            }
            catch (JsonException)
            {
                return Token.Null;
            }
        }

        /// <summary>
        /// Writes any value Token.FromObject takes as JSON text.
        /// </summary>
        public static string Encode(object value)
        {
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream))
            {
                Write(writer, Token.FromObject(in value));
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static Token Read(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var keys = new System.Collections.Generic.List<string>();
                    var values = new System.Collections.Generic.List<Token>();
                    foreach (var property in element.EnumerateObject())
                    {
                        keys.Add(property.Name);
                        values.Add(Read(property.Value));
                    }
                    return new Token(keys.Count == 0 ? JObject.Empty : JObject.Decoded(keys.ToArray(), values.ToArray()));
                case JsonValueKind.Array:
                    var items = new System.Collections.Generic.List<Token>();
                    foreach (var item in element.EnumerateArray()) items.Add(Read(item));
                    return new JArray(items.ToArray());
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return Token.Null;
            }
        }

        static void Write(Utf8JsonWriter writer, Token token)
        {
            switch (token?.Type ?? TokenType.Null)
            {
                case TokenType.Object:
                    writer.WriteStartObject();
                    foreach (var pair in token.Object)
                    {
                        writer.WritePropertyName(pair.Key);
                        Write(writer, pair.Value);
                    }
                    writer.WriteEndObject();
                    break;
                case TokenType.Array:
                    writer.WriteStartArray();
                    foreach (var item in token.Array) Write(writer, item);
                    writer.WriteEndArray();
                    break;
                case TokenType.String:
                    writer.WriteStringValue(token.StringInstance);
                    break;
                case TokenType.Number:
                    writer.WriteNumberValue(token.Number);
                    break;
                case TokenType.Boolean:
                    writer.WriteBooleanValue((bool)token.Value);
                    break;
                default:
                    writer.WriteNullValue();
                    break;
            }
        }
    }
}
