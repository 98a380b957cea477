/*
 * Carries a session description's type and SDP text to event handlers.
 */
using System;

namespace WebRtcNativeSharp.Models
{
    public class DescriptionEventArgs
    {
        public string Type { get; set; }
        public string Sdp { get; set; }
    }
}
