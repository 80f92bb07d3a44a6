using System;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// The outcome of trying an XPath: "OK" or the error's message
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        public string Status { get; set; }
    }
}
