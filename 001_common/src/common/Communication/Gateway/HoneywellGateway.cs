/*
 * Declares the HONEYWELL gateway as an MEF export, so a container lookup by that metadata value
 * creates it. It answers with its own address lookup, fixed port 4901 and gateway type. Its
 * constructor fills in the network id and message factory inherited from Gateway.
 */
using System.ComponentModel.Composition;
using common.Communication.GSAP;
using common.Communication.GSAP.MessageFactories;

namespace common.Communication.Gateway
{
    [Export(typeof(IGateway))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    [ExportMetadata("GatewayType", eGsap.eGatewayType.HONEYWELL)]
    public class HoneywellGateway : Gateway
    {
        protected override string DefaultIpAddress
        {
            get
            {
                return Properties.CommonSettings.Default.GatewayIP(eGsap.eGatewayType.HONEYWELL);
            }
        }

        public override int Port
        {
            get
            {
                return 4901;
            }
        }

        public override eGsap.eGatewayType GwType
        {
	        get { return eGsap.eGatewayType.HONEYWELL; }
        }

        public HoneywellGateway()
        {
            // Both the subnet id and the message factory here are the Yokogawa ones, not
            // Honeywell-specific values.
            NetworkId = Properties.CommonSettings.Default.IsaSubnetIdYoko;
            MsgFactory = new GsapMessageFactoryYokogawa();
        }
    }
}
