// Stand-in for BestHTTP's JSON array.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BestHTTP.JSON
{
    public static partial class Json
    {
        public sealed class JArray : IReadOnlyList<Token>
        {
            readonly Token[] items;

            public JArray(Token[] items)
            {
                this.items = (items ?? System.Array.Empty<Token>()).Select(item => item ?? Token.Null).ToArray();
            }

            public Token this[int index] => items[index];

            public int Count => items.Length;

            public List<object> ToLegacyList() => items.Select(item => item.ToLegacy()).ToList();

            public IEnumerator<Token> GetEnumerator() => ((IEnumerable<Token>)items).GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
