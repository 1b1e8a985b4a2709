/*
 * Builds and parses GSAP pieces without any connection. The tests cover attribute strings, where
 * Nivis publish and subscribe frames take their data CRC from, and a Nivis session request
 * converted by the factory. They also check a contract response that carries a failure code.
 * NivisFrame produces a complete frame with both CRCs, so the factory's parser sees the same
 * layout a gateway sends.
 */
using System.Collections.Generic;
using System.Linq;
using common.Communication.GSAP.MessageFactories;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.GSAP.PacketFormats.Nivis;
using common.Communication.GSAP.Util;
using common.Communication.ISA100.Generic;
using common.Communication.ISA100.Nivis_API;
using common.Utilities;
using Xunit;
using static common.Communication.GSAP.eGsap;

namespace common.Tests.Gateway
{
    /// <summary>
    /// The GSAP packets and their parts, built and parsed without a gateway.
    /// </summary>
    public class GsapPacketTests
    {
        /// <summary>
        /// Five distinct bytes, so a shifted or truncated payload cannot match.
        /// </summary>
        private static readonly byte[] Payload = { 0x11, 0x22, 0x33, 0x44, 0x55 };

        /// <summary>
        /// A Nivis frame as a gateway sends it: header, header CRC, the body, then the CRC of the body.
        /// </summary>
        private static List<byte> NivisFrame(ServiceType service, IEnumerable<byte> body)
        {
            var data = body.ToArray();
            var frame = new List<byte> { 3, (byte)service };
            // Two four-byte header fields come before the length.
            frame.AddRangeN(1u);
            frame.AddRangeN(7u);
            // The length counts the body and its trailing CRC: for a 17-byte body, 17 +
            // DataCrcLength.
            frame.AddRangeN((uint)(data.Length + GsapMessageNivis.DataCrcLength));
            // The header CRC covers the first HeaderWithoutCrc bytes and is appended before the
            // body, so it never includes body bytes.
            frame.AddRangeN(Crc32cGS.ComputeCrcAndReverse(frame.ToArray(), 0, GsapMessageNivis.HeaderWithoutCrc));
            frame.AddRange(data);
            // The body CRC starts at HeaderSize and spans only the body.
            frame.AddRangeN(Crc32cGS.ComputeCrcAndReverse(frame.ToArray(), GsapMessageNivis.HeaderSize, data.Length));
            return frame;
        }

        [Theory]
        [InlineData("12:34:5:6", 12, 34, 5, 6)]
        [InlineData("12:34", 12, 34, 0, 0)]
        public void AnAttributeStringGivesItsIdsAndIndices(string text, byte oid, byte attr, byte index0, byte index1)
        {
            // Missing indices default to 0, as the second case shows.
            var attribute = new GsapAttribute(text);

            Assert.Equal(new[] { oid, attr, index0, index1 },
                new[] { attribute.ObjectId, attribute.AttributeId, attribute.Index0, attribute.Index1 });
        }

        [Fact]
        public void APublishIndicationReadsItsDataCrcAfterThePayload()
        {
            // Twelve leading bytes precede the payload; the parser must skip exactly these bytes
            // to return the payload as PData.
            var frame = NivisFrame(ServiceType.PublishIndication, new byte[12].Concat(Payload));

            var indication = (GIndicationNivisPublish)new GsapMessageFactoryNivis().Create(frame);

            Assert.Equal(Payload, indication.PData);
            // DataCrc must be the frame's last four bytes, read the way AsUint32 reads them with
            // its flag set.
            Assert.Equal(frame.AsUint32(frame.Count - 4, true), indication.DataCrc);
        }

        [Fact]
        public void ASubscribeConfirmReadsItsDataCrcAfterThePayload()
        {
            // Nine leading bytes here, so the subscribe confirm's payload starts three bytes
            // earlier than the publish indication's.
            var frame = NivisFrame(ServiceType.SubscribeResponse, new byte[9].Concat(Payload));

            var confirm = (GSubscribeConfirmNivis)new GsapMessageFactoryNivis().Create(frame);

            Assert.Equal(Payload, confirm.PData);
            Assert.Equal(frame.AsUint32(frame.Count - 4, true), confirm.DataCrc);
        }

        [Fact]
        public void ANivisSessionRequestKeepsTheSessionDuration()
        {
            var generic = new GSessionRequestNivis { SessionDuration = 600, NetworkId = 1 };

            // The factory's conversion from the generic request must carry both fields across.
            var request = (IGSessionRequest)new GsapMessageFactoryNivis().Create(generic);

            Assert.Equal(600, request.SessionDuration);
            Assert.Equal(1, request.NetworkId);
        }

        [Fact]
        public void AContractFailureWithRetryGuidanceIsNotReadAsAContract()
        {
            // The bytes after the failure code are not read as a contract: ContractId stays 0 even
            // though 0x00 and 0x10 follow.
            var response = new IsaScoResponse(new List<byte> { 1, (byte)eModemContractResponseCode.failure_with_retry_guidance, 0x00, 0x10 });

            Assert.Equal(eModemContractResponseCode.failure_with_retry_guidance, response.ResponseCode);
            Assert.Equal(0, response.ContractId);
        }
    }
}
