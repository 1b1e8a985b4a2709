/*
 * Reads how many objects a device's concentrator publishes and cuts the device's publish structure
 * to that many entries.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using common.Communication.DataFormat;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100.Generic;

namespace common.Communication.Gateway
{
    public static partial class GatewayExtensions
    {
        /// <summary>
        /// Reads the concentrator's publish structure, of which only the first ActualPublishingObjects items are published.
        /// </summary>
        public static async Task<PublishPacketStructure> ReadPublishStructAndNumberOfObjectsAsync(this IGateway gateway, IDevice device, CancellationToken ct)
        {
            var numberOfObjects = await gateway.IsaReadAsync(device, (ushort)eIsaZalleNoObjectIds.Concentrator,
                (ushort)eConcentratorAttr.ActualPublishingObjects, token: ct).ConfigureAwait(false);
            var structure = await gateway.ReadPublishStructureAsync(device, ct).ConfigureAwait(false);
            // Only the first byte of the reply is used as the count. With 3 there and 5 entries
            // read, the first 3 are kept; a count above the entries read keeps them all.
            return PublishPacketStructure.Create(structure.Take(numberOfObjects.Data[0]).ToList());
        }
    }
}
