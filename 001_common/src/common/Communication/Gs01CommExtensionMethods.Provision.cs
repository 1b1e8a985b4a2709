using System.Threading.Tasks;
using common.ServicePort;
using common.ServicePort.Messages;

namespace common.Communication
{
    public static partial class Gs01CommExtensionMethods
    {
        /// <summary>
        /// Writes the provisioning information and waits for the device's acknowledgement, which holds what it now stores.
        /// </summary>
        public static Task<ServicePortCommProvisionMsg> CommunicationWriteProvisionAsync(this GS01Base dut, ServicePortCommProvisionMsg provisioningMsg)
        {
            // Returns the device's response rather than the message sent, so callers can compare
            // it with what they asked for.
            return dut.ServicePort.WriteAndWaitForResponseAsync(provisioningMsg);
        }
    }
}
