/*
 * Wraps a device Message for storage in the local database, keyed by the message's TransactionID
 * as text.
 */
using EvsaRix.Models.SongLibrary;
using EvsaRix.LocalDB;
using ObsaVia.DTO.Device;

namespace EvsaRix.Models.Communication
{
    public class OfflineResponse<T> : DBModel where T : Message
    {
        /// <summary>
        /// Leaves OriginalMessage null, so GetPrimaryKey throws until a message is assigned.
        /// </summary>
        public OfflineResponse() { }
        public OfflineResponse(T Message)
        {
            this.OriginalMessage = Message;
        }

        public T OriginalMessage { get; set; }


        public override string GetPrimaryKey()
        {
            return this.OriginalMessage.TransactionID.ToString();
        }

    }
}
