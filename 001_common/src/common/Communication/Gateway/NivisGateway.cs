/*
 * Declares the NIVIS gateway as an MEF export found through its metadata type. It takes its
 * address from settings and its port from eGsap.PortNivis. Its constructor sets the Nivis subnet
 * id and message factory.
 */
using System.ComponentModel.Composition;
using common.Communication.GSAP;
using common.Communication.GSAP.MessageFactories;

namespace common.Communication.Gateway
{
	[Export(typeof(IGateway))]
	[PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    [ExportMetadata("GatewayType", eGsap.eGatewayType.NIVIS)]
	public class NivisGateway : Gateway
	{
		protected override string DefaultIpAddress
		{
			get
			{
                return Properties.CommonSettings.Default.GatewayIP(eGsap.eGatewayType.NIVIS);
			}
		}

		public override int Port
		{
			get
			{
				return eGsap.PortNivis;
			}
		}

        public override eGsap.eGatewayType GwType
        {
	        get { return eGsap.eGatewayType.NIVIS; }
        }

        public NivisGateway()
        {
            NetworkId = Properties.CommonSettings.Default.IsaSubnetIdNivis;
            MsgFactory = new GsapMessageFactoryNivis();
        }
	}
}
