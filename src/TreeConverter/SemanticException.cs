/*
 * Exception pairing its message with a Location, held in an internal field the internal
 * constructor sets.
 */
using CommonUnit;
using System;

namespace TreeConverter
{
    public class SemanticException : Exception
    {
        internal Location Loc;

        internal SemanticException(string message, Location Loc)
            : base(message)
        {
            this.Loc = Loc;
        }
    }
}
