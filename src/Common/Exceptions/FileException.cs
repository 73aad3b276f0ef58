using System;

namespace DAction360D.Common.Exceptions
{
    /// <summary>
    /// Reading the recordings failed.
    /// </summary>
    class FileException : Exception
    {
        public FileException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
