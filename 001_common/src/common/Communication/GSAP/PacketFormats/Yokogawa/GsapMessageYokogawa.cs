/*
 * Abstract root of this family of GSAP messages. It fixes the header length, which subclasses use
 * as the offset where payload parsing starts. The parameterless constructor is used for outgoing
 * messages and sets Version to 1. The byte-list constructor leaves parsing to GsapMessageBase.
 */
using System;
using System.Collections.Generic;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.PacketFormats.Nivis;
using common.Utilities;

namespace common.Communication.GSAP.PacketFormats.Yokogawa
{
    [Serializable]
    public abstract class GsapMessageYokogawa : GsapMessageBase,
                                                IGsapMessageYokogawa,
                                                IGsapMessage
    {
        public const int ServiceTypePosition = 1;
        /// <summary>
        /// Parsers start reading payload at this offset, and payload ends at DataSize + HeaderSize.
        /// </summary>
        public const int HeaderSize = 14;

        protected GsapMessageYokogawa()
        {
            // Only outgoing messages get Version 1 here. Parsed messages keep whatever the base
            // constructor sets.
            Version = 1;
        }


        protected GsapMessageYokogawa(List<byte> bytes) : base(bytes)
        {
        }

        public override string ToString()
        {
            return Utility.GetStringFromProperties(this);
        }
    }
}
