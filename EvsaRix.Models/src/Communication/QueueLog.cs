/*
 * Local-database record holding a device Message, keyed by its own TransactionID property.
 */
using EvsaRix.LocalDB;
using ObsaVia.DTO.Device;

namespace EvsaRix.Models.Communication
{
    public class QueueLog : DBModel
    {
        public Message OriginalMessage { get; set; }
        /// <summary>
        /// Separate from OriginalMessage's TransactionID; nothing here keeps the two equal, and the
        /// key comes from this one.
        /// </summary>
        public long TransactionID { get; set; }

        public override string GetPrimaryKey()
        {
            return TransactionID.ToString();
        }
    }
}
