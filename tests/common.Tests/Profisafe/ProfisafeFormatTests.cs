/*
 * Checks PROFIsafe formats against fixed values. It covers the iPar CRC constants and their round
 * trip with the iPar byte, the FPar byte layout and CRC, and host and device telegrams with their
 * CRC24. It also covers parsing test lines into control or status bytes and how the simple
 * translator and unit handle an empty message. Hex turns bytes into uppercase two-digit hex, so
 * whole buffers compare as one string.
 */
using System.Collections.Generic;
using System.Linq;
using common.Communication.Conseptuals;
using common.Communication.Profisafe.Auxiliary;
using common.Communication.Profisafe.DataFormat;
using common.Communication.Profisafe.Message;
using common.ServicePort.communication;
using Xunit;

namespace common.Tests.Profisafe
{
    // Known values: CRC tables of the PROFIsafe polynomials 0x4EAB (16 bit), 0x5D6DCB (24 bit) and 0xF4ACFB13 (32 bit),
    // computed bit by bit, MSB first, from a zero start value.
    public class ProfisafeFormatTests
    {
        [Theory]
        [InlineData(IPar.eConfig.Methane, IPar.MethaneCrc, 0xF4ACFB13u)]
        [InlineData(IPar.eConfig.PropaneUsInteger, IPar.PropaneCrcUsInteger, 0xE5FDFCBFu)]
        public void TheIParCrcIsTheCrc32OfTheIParByteBothWays(IPar.eConfig config, uint constant, uint crc32)
        {
            // The constant must equal the CRC32 of the config byte, both computed directly and
            // read through IPar.CRC, and setting CRC must give the config back.
            Assert.Equal(crc32, constant);
            Assert.Equal(crc32, ProfIsafeCrc.psd_CRC32((byte)config));
            Assert.Equal(crc32, (uint)new IPar { Config = config }.CRC);
            Assert.Equal(config, new IPar { CRC = crc32 }.Config);

            var value = (byte)config;
            // The config byte packs three fields: the low six bits give the gas, bit 0x40 selects
            // integer over float, and bit 0x80 NIOSH over IEC; GetIPar must rebuild the same
            // config from them.
            Assert.Equal((IPar.eGasConfig)(value & 0x3F), IPar.GetGasType(config));
            Assert.Equal((value & 0x40) != 0 ? IPar.eGasValueFormat.INTEGER : IPar.eGasValueFormat.FLOAT, IPar.GetDataFormat(config));
            Assert.Equal((value & 0x80) != 0 ? IPar.eLELStandard.NIOSH : IPar.eLELStandard.IEC, IPar.GetLELStandard(config));
            Assert.Equal(config, IPar.GetIPar(IPar.GetGasType(config), IPar.GetLELStandard(config), IPar.GetDataFormat(config)));
        }

        [Fact]
        public void FParSerializesForItsCrcAndTravelsInTheServicePortLayout()
        {
            var fpar = new FPar(0x2222, IPar.eConfig.PropaneInteger);

            // Serialize gives the bytes the FPar CRC is computed over. AsBytes gives the
            // service-port order: the same twelve bytes with the first four moved behind the other
            // eight, then the two-byte CRC.
            Assert.Equal("4A0D5DB30448000122225DC0", Hex(fpar.Serialize()));
            Assert.Equal(0xC5E9, fpar.FParCrc);
            Assert.Equal("0448000122225DC04A0D5DB3C5E9", Hex(fpar.AsBytes));

            var index = 0;
            // Parses AsBytes from index 0 as the device's fparam_t and converts it implicitly to
            // FPar; config, CRC and layout must survive the round trip.
            var fromDevice = new fparam_t(fpar.AsBytes.ToArray(), ref index);
            FPar decoded = fromDevice;
            Assert.Equal(IPar.eConfig.PropaneInteger, decoded.IPar0.Config);
            Assert.Equal(fpar.FParCrc, decoded.FParCrc);
            Assert.Equal(Hex(fpar.AsBytes), Hex(decoded.AsBytes));
        }

        [Fact]
        public void TelegramsCarryPayloadControlOrStatusByteAndTheCrc24OverFParCrcAndMonitoringNumber()
        {
            var fpar = new FPar(0x2222);
            Assert.Equal(0x1BE8, fpar.FParCrc);

            var host = new ControlByte { Toggle_H = true, activate_FV = true };
            // A host telegram with no payload is the control byte followed by three CRC bytes;
            // with Toggle_H and activate_FV set, the control byte is 0x30.
            var hostPdu = ProfisafeMessage.CreatePacket(fpar, host.B, new MonitoringNumber(), new byte[0]);
            Assert.Equal("30AB5B7D", Hex(hostPdu));
            Assert.Equal(0xAB5B7Du, new ProfisafeHostMessage(fpar, host, new MonitoringNumber(), new byte[0]).Crc);

            // A device telegram is the five payload bytes, the status byte 0x20 and the CRC24;
            // parsing it back must split out the same parts, with 0x20 read as Toggle_d set.
            var pdu = ProfisafeMessage.CreatePacket(fpar, 0x20, new MonitoringNumber(5), new byte[] { 0x80, 0x41, 0x20, 0, 0 });
            Assert.Equal("804120000020C3D845", Hex(pdu));
            var device = new ProfiSafeDeviceMessage(pdu.ToArray());
            Assert.Equal(0xC3D845u, device.Crc);
            Assert.Equal("8041200000", Hex(device.Payload));
            Assert.True(device.StatusByte.Toggle_d);
            // Recomputes the parsed CRC from the FPar CRC, monitoring number 5, the payload and
            // the status byte.
            Assert.Equal((int)device.Crc, ProfIsafeCrc.psd_InputDataCRC(fpar.FParCrc, 5, device.Payload, device.StatusByte.B));
        }

        [Theory]
        [InlineData("SLAVE_rcv[pv][1][1][7][0][ok]", 7u, "14", PsTestLineType.SlaveReceive)]
        [InlineData("SLAVE_rcv[pv][0][0][7][1][nok]", 7u, "20", PsTestLineType.SlaveReceive)]
        [InlineData("SLAVE_send[1][0][1][1][9][1]", 9u, "6C", PsTestLineType.SlaveSend)]
        public void TestLinesBuildControlAndStatusBytes(string line, uint mnr, string controlOrStatus, PsTestLineType type)
        {
            var fpar = new FPar(0x2222);
            Assert.Equal(type, ProfisafeMessage.GetLineType(line));

            var packet = ProfisafeMessage.CreatePacketFromText(fpar, line, out var parsedMnr);

            Assert.Equal(mnr, parsedMnr);
            // The byte just before the three CRC bytes is the control or status byte; everything
            // before it is payload.
            var cs = packet[packet.Length - 4];
            Assert.Equal(controlOrStatus, cs.ToString("X2"));
            var payload = packet.Take(packet.Length - 4).ToArray();
            var crc = ProfIsafeCrc.psd_OutputDataCRC_AsList(fpar.FParCrc, mnr, payload, cs);
            // A line marked nok must yield a CRC whose last byte is one less than the correct one,
            // so the expected byte is lowered the same way.
            if (line.EndsWith("[nok]"))
            {
                crc[2]--;
            }
            Assert.Equal(Hex(crc), Hex(packet.Skip(packet.Length - 3)));
        }

        [Fact]
        public void TheTranslatorTakesAnEmptyUpgoingMessageAsNew()
        {
            var translator = new SimpleProtocolTranslator();

            // An empty upgoing message must leave UpgoingPs empty instead of failing.
            translator.UpdateUpGoing(new List<byte>());

            Assert.Empty(translator.UpgoingPs);
        }

        [Fact]
        public void ADeviceUnitTakesAnEmptyMessageAsNewAndAnswersWithIndexZero()
        {
            var unit = new SimpleProfisafeUnit(0x2222, isController: false);

            var answer = unit.Tick(new List<byte>());

            // After one tick on an empty message the unit keeps no input, its index has moved to
            // 1, and the answer starts with 0, the index it answered with.
            Assert.Empty(unit.InMsg);
            Assert.Equal(1, unit.i);
            Assert.Equal(0, answer[0]);
        }

        private static string Hex(System.Collections.Generic.IEnumerable<byte> bytes) => string.Concat(bytes.Select(b => b.ToString("X2")));
    }
}
