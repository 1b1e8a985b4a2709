using System.Collections.Generic;
using common.ServicePort;
using common.ServicePort.Messages;
using Xunit;

namespace common.Tests.ServicePort
{
    public class ServicePortCodecTests
    {
        [Fact]
        public void StartAndEscapeBytesInThePayloadAreEscapedAndComeBack()
        {
            var msg = new ServicePortMessage(eModuleId.MODULE_ID_COMMUNICATION_CONFIG, 0x0C, eServicePortOperation.Write, new byte[] { 0x01, 0xF1, 0xF2, 0x02 });

            var wire = ServicePortCodec.Encode(msg);

            Assert.Equal(new byte[] { 0xF1, 0x44, 0x0C, 0x02, 0x06, 0x01, 0xF2, 0x0E, 0xF2, 0x0D, 0x02 }, wire);
            var decoded = new ServicePortCodec().Parse(new List<byte>(wire));
            Assert.Equal(eModuleId.MODULE_ID_COMMUNICATION_CONFIG, decoded.ObjectId);
            Assert.Equal(eServicePortOperation.Write, decoded.Operation);
            Assert.Equal(new byte[] { 0x01, 0xF1, 0xF2, 0x02 }, decoded.Data);
        }
    }
}
