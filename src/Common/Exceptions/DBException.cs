using System;

namespace DAction360D.Common.Exceptions
{
    /// <summary>
    /// A database operation failed.
    /// </summary>
    class DBException : Exception
    {
        public DBException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
