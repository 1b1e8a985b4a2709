/*
 * Header shared by GSAP messages: version, service type, session id, transaction id and data size.
 * One constructor reads these from raw bytes and records in Position where the body begins.
 * AsBytes writes the same header back, taking the service type from the subclass. HeaderCrc is
 * only held as a property and takes part in neither path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Common
{
    [Serializable]
    public abstract class GsapMessageBase : IGsapMessage
    {
        protected const int HeaderSizeWithoutCrc = 14;

        protected GsapMessageBase(IEnumerable<byte> data)
        {
            var i = 0;
            // Reuses the input if it is already an array, otherwise copies it once so indexing
            // stays cheap.
            var tempBytes = data as byte[] ?? data.ToArray();

            Version = tempBytes[i++];
            // skip the ServiceType part:
            i++;

            // Each 32-bit field takes 4 bytes after the version and service type bytes, so
            // Position ends at 2 + 4 + 4 + 4 = 14, equal to HeaderSizeWithoutCrc.
            SessionId = tempBytes.AsUint32(ref i, true);
            TransactionId = tempBytes.AsUint32(ref i, true);
            DataSize = tempBytes.AsUint32(ref i, true);
            Position = i;
        }

        protected GsapMessageBase()
        {
           
        }

        public abstract eGsap.ServiceType ServiceType { get; }

        public virtual List<byte> AsBytes()
        {
            // The service type comes from the subclass's fixed value, not from any parsed byte.
            var message = new List<byte> { Version, (byte)ServiceType };
            message.AddRangeN(SessionId);
            message.AddRangeN(TransactionId);
            message.AddRangeN(DataSize);
            return message;
        }

        public virtual byte Version { get; set; } = 1;
        public abstract uint DataSize { get; set; }

        public uint SessionId { get; set; }
        public uint TransactionId { get; set; }

        protected int Position { get; set; }

        private uint _headerCrc;
        public uint HeaderCrc { get { return _headerCrc; } set { _headerCrc = value; } }

        #region Overrides
        public override string ToString()
        {
            return Utility.GetStringFromProperties(this);
        } 
        #endregion
    }
}
