/*
 * Pairs a command name with a dictionary of string keys and values.
 */
using System.Collections.Generic;

namespace ACPlus
{
    public struct CommsData
    {
        internal string Command;
        internal Dictionary<string, string> Content;
    }
}
