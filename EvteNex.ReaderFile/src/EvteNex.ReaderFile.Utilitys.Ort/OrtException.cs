/*
 * Exception that carries an integer error code, set once in the constructor, alongside its
 * message.
 */
using System;

namespace EvteNex.ReaderFile.Utilitys.Ort
{
    public sealed class OrtException : Exception
    {
        public int ErrorCode { get; private set; }

        public OrtException(int code, string message) : base(message)
        {
            ErrorCode = code;
        }
    }
}
