/*
 * Event data wrapping one raw message string, fixed at construction because the property has no
 * setter.
 */
using System;
using Foundation;

namespace zentaLio.Models
{
    public class WebViewExRawMessageReceivedEventArgs : EventArgs
    {
        public string Message { get; }

        public WebViewExRawMessageReceivedEventArgs(string message)
        {
            this.Message = message;
        }
    }
}
