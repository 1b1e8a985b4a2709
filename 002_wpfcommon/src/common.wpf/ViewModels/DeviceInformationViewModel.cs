using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using common.ServicePort;
using common.ServicePort.Messages;
using common.Utilities;
using common.wpf.Commands;

namespace common.wpf.ViewModels
{
    public class DeviceInformationViewModel : Gs01ViewModelBase
    {

        public DeviceInformationViewModel(IGs01Creator creator = null) 
            : base(null, creator)
        {
        }


        public AsyncCommand ReadVersionInfoCommand
        {
            get
            {
                // The getter builds a new command on every read.
                return new WriteToGs01Command(GS01, async _ =>
                {
                    await GS01.ServicePort.WriteAndWaitForAckAsync(new ServicePortVersionMessage());
                    await GS01.ServicePort.WriteAndWaitForAckAsync(new ServicePortHardwareMessage());
                    // If FirmwareInfo is null, a null version number is passed to the MAC message.
                    await GS01.ServicePort.WriteAndWaitForAckAsync(new ServicePortMacMessage(GS01.FirmwareInfo?.VersionNumber));
                });
            }
        }
    }
}
