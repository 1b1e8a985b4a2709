/*
 * Default communication parameters for Rev3_1: join and contract frequencies, communication
 * timeouts, safety F-parameters, blindspot settings, and publish and reconnect factors.
 */
using System;
using common.Communication.Profisafe.DataFormat;
using common.Properties;
using common.ServicePort.communication;
using common.ServicePort.common;

namespace common.Communication
{
    public static class DefaultCommunicationSettings
    {
        public static class Rev3_1
        {
            public static byte JoinFrequency { get; } = 30;
            public static byte ContractFrequency { get; } = 30;

            public static comm_timeout_t CommunicationTimeout { get; } = new comm_timeout_t()
            {
                MaxWaitCommTime0 = 3600,
                MaxWaitCommTime = 600,
                MaxRadioOffTime = 3600
            };


            public class FPar
            {
                public const UInt16 Source = 1;
                /// <summary>
                /// Read from application settings on every access, unlike the constants around it.
                /// </summary>
                public static UInt16 Destination => CommonSettings.Default.F_AddressNivis;
                public const Int32 WatchDog = 24 * 1000;
                public const IPar.eConfig IPar = Profisafe.DataFormat.IPar.eConfig.Methane;
            }

            /// <summary>
            /// A single BlindspotSettings instance with its defaults, shared by every reader of
            /// this property.
            /// </summary>
            public static BlindspotSettings BlindspotSettings { get; } = new BlindspotSettings();

            public static byte PublishFactor { get; } = 6;
            public static byte ReconnectFactor { get; } = 15;
        }

    }
}
