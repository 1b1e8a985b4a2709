/*
 * MEF exports this as the Yokogawa gateway with GatewayType metadata, and each import gets a new
 * instance. It sets the Yokogawa network id and GSAP message factory. It takes its default IP from
 * settings and uses the fixed Yokogawa port.
 */
using System.ComponentModel.Composition;
using static common.Communication.GSAP.eGsap;
using common.Communication.GSAP.MessageFactories;
using common.Properties;

namespace common.Communication.Gateway
{
    [Export(typeof(IGateway))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportMetadata("GatewayType", eGatewayType.YOKOGAWA)]
    public class YokogawaGateway : Gateway
    {
        public YokogawaGateway()
        {
            NetworkId = CommonSettings.Default.IsaSubnetIdYoko;
            MsgFactory = new GsapMessageFactoryYokogawa();
        }
        protected override string DefaultIpAddress => CommonSettings.Default.GatewayIP(eGatewayType.YOKOGAWA);
        public override int Port => PortYokogawa;
        public override eGatewayType GwType => eGatewayType.YOKOGAWA;
    }
}
