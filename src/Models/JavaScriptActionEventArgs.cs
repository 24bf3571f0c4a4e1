/*
 * Event data carrying a single string payload that only its constructor sets.
 */
using System;

namespace zentaLio.Models
{
    public class JavaScriptActionEventArgs : EventArgs
    {
        public string Payload { get; private set; }
        public JavaScriptActionEventArgs(string payload)
        {
            this.Payload = payload;
        }
    }
}
