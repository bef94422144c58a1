// Stand-in for the device maker's HID++ library: the error a simulated device answers a request with.
using System;

namespace logi.hidppio.errors
{
    /// <summary>The device answered a request with an error.</summary>
    public class ResponseError : Exception
    {
        public ResponseError(string message, byte errorCode = 0x05, string request = "", string response = "") : base(message)
        {
            ErrorCode = errorCode;
            Request = request;
            Response = response;
        }

        public byte ErrorCode { get; }
        public string Request { get; }
        public string Response { get; }
    }
}
