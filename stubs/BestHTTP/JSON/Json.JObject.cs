// Stand-in for BestHTTP's JSON object.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BestHTTP.JSON
{
    public static partial class Json
    {
        public class JObject : IReadOnlyDictionary<string, Token>
        {
            public static readonly JObject Empty = new ValueView(System.Array.Empty<string>(), System.Array.Empty<Token>());

            readonly Dictionary<string, Token> fields = new Dictionary<string, Token>();

            /// <summary>
            /// A repeated key keeps its last value.
            /// </summary>
            public JObject(string[] keys, Token[] values)
            {
                for (int i = 0; i < keys.Length; i++) fields[keys[i]] = values[i] ?? Token.Null;
            }

            /// <summary>
            /// Decoded objects can also be read as IReadOnlyDictionary&lt;string, object&gt; of plain values,
            /// as the config reader does. JObject itself offers only the Token view, so that an overload
            /// taking either dictionary stays unambiguous for a JObject argument.
            /// </summary>
            internal static JObject Decoded(string[] keys, Token[] values) => new ValueView(keys, values);

            public Token this[string key] => fields[key];

            public int Count => fields.Count;

            public IEnumerable<string> Keys => fields.Keys;

            public IEnumerable<Token> Values => fields.Values;

            public bool ContainsKey(string key) => fields.ContainsKey(key);

            public bool TryGetValue(string key, out Token value) => fields.TryGetValue(key, out value);

            public Dictionary<string, object> ToLegacyDict() => fields.ToDictionary(pair => pair.Key, pair => pair.Value.ToLegacy());

            public IEnumerator<KeyValuePair<string, Token>> GetEnumerator() => fields.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            sealed class ValueView : JObject, IReadOnlyDictionary<string, object>
            {
                public ValueView(string[] keys, Token[] values) : base(keys, values)
                {
                }

                object IReadOnlyDictionary<string, object>.this[string key] => this[key].Value;

                IEnumerable<object> IReadOnlyDictionary<string, object>.Values => Values.Select(value => value.Value);

                bool IReadOnlyDictionary<string, object>.TryGetValue(string key, out object value)
                {
                    value = TryGetValue(key, out var token) ? token.Value : null;
                    return token != null;
                }

                IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator() =>
                    fields.Select(pair => new KeyValuePair<string, object>(pair.Key, pair.Value.Value)).GetEnumerator();
            }
        }
    }
}
