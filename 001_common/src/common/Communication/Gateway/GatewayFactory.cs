using System.ComponentModel.Composition.Hosting;
using System.Linq;
using common.Communication.GSAP;

namespace common.Communication.Gateway
{
    
    // Dette er en forsøgt MEF-construction (ikke rigtigt MEF, siden vi ikke har brug for at fyre hele karavanen af når vi kun bruger gateway delen).
    public static class GatewayFactory
    {
        private static readonly CompositionContainer Container;

        static GatewayFactory()
        {
            // Only parts in the executing assembly are discovered, so a gateway exported from any
            // other assembly is never returned.
            Container = new CompositionContainer(new System.ComponentModel.Composition.Hosting.AssemblyCatalog(System.Reflection.Assembly.GetExecutingAssembly()));
        }

        public static IGateway Create(eGsap.eGatewayType gwType)
        {            
            var exports = Container.GetExports<IGateway, IGatewayMetadata>();
            // First throws InvalidOperationException when no export has this gateway type in its
            // metadata.
            var match = exports.First(gw => gw.Metadata.GatewayType == gwType);
            return match.Value;
        }
    }

}
