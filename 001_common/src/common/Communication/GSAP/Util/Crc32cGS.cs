/*
 * Computes and checks the CRC-32C values used by Nivis GSAP frames. The header CRC covers the
 * first HeaderWithoutCrc bytes. The data CRC covers the data section after HeaderSize, excluding
 * its own trailer. Every result passes through ComputeCrcAndReverse, which byte-swaps the raw
 * checksum before it is compared or appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.Communication.GSAP.MessageFactories;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.PacketFormats.Nivis;
using common.Utilities;

namespace common.Communication.GSAP.Util
{
    public static class Crc32cGS
    {
        private static readonly Utilities.Logger logger = new Logger("Crc32cGS");

        public static bool CheckHeaderCrc(GsapMessageNivis gsapMessageNivis)
        {
            // The message is reserialized, and its CRC is compared with the stored HeaderCrc, so
            // any field change since parsing makes the check fail.
            return ComputeHeader(gsapMessageNivis, gsapMessageNivis.AsBytes()) == gsapMessageNivis.HeaderCrc;
        }

        public static UInt32 ComputeCrcAndReverse(byte[] buf, int offset, int length)
        {
            UInt32 retVal;
            try
            {
                retVal = Crc32C.Crc32CAlgorithm.Compute(buf, offset, length);
            }
            catch (ArgumentOutOfRangeException e)
            {
                // The offset, length and their sum are logged so that a frame shorter than its
                // declared sizes can be diagnosed; the exception is then rethrown unchanged.
                logger.LogDebug(string.Format("{0} buffer: {1} with lenght:{2}, offset:{3}, requested length: {4}. Total: {5}",
                    e, buf.AsHexString(), buf.Length, offset,length, offset+length));
                throw;
            }

            // On a little-endian machine, this reverses the byte order of the checksum, so
            // 0x11223344 becomes 0x44332211.
            var reversed = BitConverter.GetBytes(retVal).ToList();
            reversed.Reverse();
            retVal = BitConverter.ToUInt32(reversed.ToArray(), 0);

            return retVal;
        }

        public static uint ComputeData(this IGsapMessage gsapMessageNivis)
        {
            // The message is serialized through the Nivis factory, which appends the data CRC when
            // DataSize is above 0. The range then stops DataCrcLength bytes short of the data end,
            // so that trailer is not part of its own checksum.
            return Crc32cGS.ComputeCrcAndReverse(new GsapMessageFactoryNivis().Serialize(gsapMessageNivis).ToArray(),
                GsapMessageNivis.HeaderSize, (int) gsapMessageNivis.DataSize - GsapMessageNivis.DataCrcLength);
        }

        public static uint ComputeHeader(this IGsapMessage gsapMessage)
        {
            return Crc32cGS.ComputeCrcAndReverse(gsapMessage.AsBytes().ToArray(), 0, GsapMessageNivis.HeaderWithoutCrc);
        }

        /// <summary>
        /// Serialize uses this overload on the bytes it has just built, which avoids serializing
        /// the message a second time.
        /// </summary>
        public static uint ComputeData(this IGsapMessage gsapMessageNivis, List<byte> bytes)
        {
            return Crc32cGS.ComputeCrcAndReverse(bytes.ToArray(),
                GsapMessageNivis.HeaderSize, (int) gsapMessageNivis.DataSize - GsapMessageNivis.DataCrcLength);
        }

        public static uint ComputeHeader(this IGsapMessage gsapMessageNivis, List<byte> bytes)
        {
            return Crc32cGS.ComputeCrcAndReverse(bytes.ToArray(), 0, GsapMessageNivis.HeaderWithoutCrc);
        }
    }
}
