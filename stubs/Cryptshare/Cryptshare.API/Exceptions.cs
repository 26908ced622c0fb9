// Stand-in for the Cryptshare .NET client (Cryptshare.API), written for this project.
using System;

namespace Cryptshare.API
{
    /// <summary>Base of the client's exceptions; <see cref="Code"/> is the Cryptshare error code.</summary>
    public class CryptshareException : Exception
    {
        internal CryptshareException(int code, string message, Exception inner) : base(message, inner)
        {
            Code = code;
        }

        public int Code { get; }
    }

    /// <summary>The server refused a request (its error code and message).</summary>
    public class CryptshareServerException : CryptshareException
    {
        internal CryptshareServerException(int code, string message, Exception inner = null) : base(code, message, inner) { }
    }

    /// <summary>A failure on the client side (no server answer: code -1; unreadable client store: code 60).</summary>
    public class ClientException : CryptshareException
    {
        internal ClientException(int code, string message, Exception inner = null) : base(code, message, inner) { }
    }
}
