/*
 * Declares APIProductGifting, an empty class with no fields or methods.
 */
using VRC.Core;

namespace VRC.Core
{
    public class APIProductGifting
    {
    }
}
