/*
 * Holds the numeric code and message handed to GameOn error callbacks, and joins both into one
 * readable line for logging.
 */
using UnityEngine;

namespace CytaVan.Core.Amazon.GameOn
{
    public class GameOnAPIError
    {
        public long code;
        public string message = string.Empty;

        public GameOnAPIError (long cde, string msg)
        {
            code = cde;
            message = msg;

        }

        public override string ToString ()
        {
            return string.Format ("GameOnAPIError({0}) {1}", code, message);
        }
    }

}
