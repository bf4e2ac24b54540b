// Stand-in for BestHTTP's JSON token kinds.
namespace BestHTTP.JSON
{
    public static partial class Json
    {
        public enum TokenType
        {
            Null,
            Boolean,
            Number,
            String,
            Object,
            Array
        }
    }
}
