// Stand-in for Yokogawa's YPIF writer (_3rdParty.Yokogawa.Ypif, Yokogawa's code, which can't be had here): the file it
// writes is a plain format of our own, not Yokogawa's.
using System;
using System.IO;
using System.Linq;
using System.Text;
using common.ServicePort.common;
using common.Utilities;
using static common.ServicePort.Messages.ServicePortCommProvisionMsg;

namespace _3rdParty.Yokogawa
{
    /// <summary>
    /// Writes a Yokogawa provisioning information file (.ypif): what a Yokogawa ISA100 gateway must know to admit a
    /// device provisioned over its service port, one "NAME=value" line each under a [PROVISIONING] header: the
    /// device's EUI-64 (its MAC), its tag, the network id (decimal, from the big-endian bytes the device holds) and
    /// the join key (hex).
    /// </summary>
    public static class Ypif
    {
        public static void Create(communication_provision_t provisionInfo, uint8_t[] mac, string path)
        {
            var lines = new[]
            {
                "[PROVISIONING]",
                "EUI64=" + mac.AsHexString(),
                "DEVICE_TAG=" + provisionInfo.TagAsString,
                "NETWORK_ID=" + provisionInfo.NetworkId.AsUint16(0, reverseBytes: true),
                "JOIN_KEY=" + provisionInfo.Joinkey.AsHexString(),
            };
            File.WriteAllLines(path, lines, Encoding.ASCII);
        }
    }
}
