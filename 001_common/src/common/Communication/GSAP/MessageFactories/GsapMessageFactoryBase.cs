/*
 * Declares the factory contract: build gateway-specific messages from generic ones or from raw
 * bytes, and turn messages back into bytes.
 */
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;

namespace common.Communication.GSAP.MessageFactories
{
    public abstract class GsapMessageFactoryBase : IGsapMessageFactory
    {
        public abstract IGsapMessage Create(IGsapMessage genericMessage);

        /// <summary>
        /// Returns null for any class type unless a subclass overrides it.
        /// </summary>
        protected virtual T Create<T>() where T : class, IGsapMessage
        {
            return default(T);
        }

        public abstract IGsapMessage Create(List<byte> bytes);

        public abstract IGsapMessage CreateHeader(List<byte> bytes);

        public abstract int HeaderSize { get; }

        /// <summary>
        /// The default output is the message's own bytes with nothing appended; the Nivis factory
        /// overrides this to add a data CRC.
        /// </summary>
        public virtual List<byte> Serialize(IGsapMessage message)
        {
            return message.AsBytes();
        }
    }
}
