/*
 * Exception that pairs a message with a Location; its constructor and Loc field are
 * assembly-internal.
 */
using System;
using CommonUnit;

namespace CodeGen
{
    public class CodeGenException : Exception
    {
        internal Location Loc;

        internal CodeGenException(string message, Location Loc)
            : base(message)
        {
            this.Loc = Loc;
        }

    }
}
