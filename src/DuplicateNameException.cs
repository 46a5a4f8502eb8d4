using System;

namespace ACPlus
{
    /// <summary>
    /// The exception that is thrown when an option is given an index that another option in the same list already uses. This class cannot be inherited.
    /// </summary>
    public sealed class DuplicateNameException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicateNameException"/> class.
        /// </summary>
        public DuplicateNameException() { }
    }
}
