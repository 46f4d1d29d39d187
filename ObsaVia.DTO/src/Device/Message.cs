using System;
using System.Collections.Generic;

namespace ObsaVia.DTO.Device
{
    /// <summary>
    /// Base of every request and response. The engine queues, sends and caches messages as this
    /// type; all members are serialized with the body, Auth_* included.
    /// </summary>
    public class Message
    {
        public long TransactionID { get; set; }
        public int TimeoutSeconds { get; set; }
        public int Retry_Count { get; set; }
        public string Auth_Username { get; set; }
        public string Auth_Password { get; set; }
        public bool Success { get; set; }
        public List<string> Errors { get; set; }
        public DateTime? receieved_at { get; set; }
    }
}
