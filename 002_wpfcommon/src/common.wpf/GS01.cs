/*
 * Creates a GS01Base device. If the base constructor leaves the service port without a com port,
 * the constructor falls back to the port that RealServicePort.GetComport returns for "SYSTEMTEST".
 */
using common.ServicePort;
using common.ServicePort.Messages;
using common.Utilities;
using common.wpf.ViewModels;
using MessageBox = System.Windows.MessageBox;

namespace common.wpf
{
    public class GS01 : GS01Base
    {
        public GS01(string name, IServicePort servicePort = null)
            : base(name, servicePort)
        {
            if (ServicePort.ComPort == null)
                ServicePort.ComPort = RealServicePort.GetComport("SYSTEMTEST");
        }
    }

}
