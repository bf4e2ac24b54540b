// Stand-in for BestHTTP's JSON token: one JSON value, numbers held as double.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;

namespace BestHTTP.JSON
{
    public static partial class Json
    {
        public sealed class Token
        {
            internal static readonly Token Null = new Token(TokenType.Null, null);

            readonly TokenType type;
            readonly object value;

            Token(TokenType type, object value)
            {
                this.type = type;
                this.value = value;
            }

            public Token(bool value) : this(TokenType.Boolean, value)
            {
            }

            internal Token(JObject value) : this(TokenType.Object, value)
            {
            }

            public TokenType Type => type;

            public bool IsNull => type == TokenType.Null;

            public double Number => type == TokenType.Number ? (double)value : throw Mismatch("a number");

            /// <summary>
            /// The text of a string token, null for a JSON null, and the JSON text of anything else.
            /// </summary>
            public string String => type == TokenType.Null ? null : ToString();

            /// <summary>
            /// The string itself, or null when the token is not a string.
            /// </summary>
            public string StringInstance => value as string;

            public JObject Object => TryGetObject() ?? throw Mismatch("an object");

            public JArray Array => TryGetArray() ?? throw Mismatch("an array");

            /// <summary>
            /// The plain value: string, bool, double, null, a JObject, or a read-only list of plain values.
            /// </summary>
            public object Value => type == TokenType.Array ? ((JArray)value).Select(item => item.Value).ToList() : value;

            public JObject TryGetObject() => value as JObject;

            public JArray TryGetArray() => value as JArray;

            /// <summary>
            /// Strings give their raw text; everything else its JSON text.
            /// </summary>
            public override string ToString() => value as string ?? Encode(this);

            /// <summary>
            /// The plain form old callers read: Dictionary&lt;string, object&gt; and List&lt;object&gt; all the way down.
            /// </summary>
            internal object ToLegacy() => type switch
            {
                TokenType.Object => ((JObject)value).ToLegacyDict(),
                TokenType.Array => ((JArray)value).ToLegacyList(),
                _ => value
            };

            InvalidOperationException Mismatch(string wanted) => new InvalidOperationException($"The JSON value is {type}, not {wanted}.");

            public static implicit operator Token(string value) => value == null ? Null : new Token(TokenType.String, value);

            public static implicit operator Token(double value) => new Token(TokenType.Number, value);

            public static implicit operator Token(bool value) => new Token(value);

            public static implicit operator Token(JArray value) => value == null ? Null : new Token(TokenType.Array, value);

            public static explicit operator string(Token token) => token?.String;

            /// <summary>
            /// Strings, bools, numbers, enums (by name), DateTime (UTC, ISO 8601), tokens, and lists and dictionaries of these.
            /// </summary>
            public static Token FromObject<T>(in T value) => FromValue(value);

            static Token FromValue(object value)
            {
                switch (value)
                {
                    case null:
                        return Null;
                    case Token token:
                        return token;
                    case string text:
                        return text;
                    case bool flag:
                        return flag;
                    case DateTime date:
                        var utc = date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date;
                        return utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
                    case Enum member:
                        return member.ToString();
                    case JObject obj:
                        return new Token(obj);
                    case JArray array:
                        return array;
                    case IDictionary dictionary:
                        var keys = dictionary.Keys.Cast<object>().Select(key => Convert.ToString(key, CultureInfo.InvariantCulture)).ToArray();
                        var values = dictionary.Values.Cast<object>().Select(FromValue).ToArray();
                        return new Token(new JObject(keys, values));
                    case IEnumerable items:
                        return new JArray(items.Cast<object>().Select(FromValue).ToArray());
                    case IConvertible number when IsNumber(System.Type.GetTypeCode(value.GetType())):
                        return number.ToDouble(CultureInfo.InvariantCulture);
                    default:
                        throw new NotSupportedException($"A {value.GetType()} has no JSON form.");
                }
            }

            static bool IsNumber(TypeCode code) => code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }
    }
}
