namespace common.Communication.ISA100
{
    /// <summary>
    /// The nested structs only scope constant names; nothing creates instances of them.
    /// </summary>
    public struct Gs01Specific
    {
        /// <summary>
        /// All these ids are below 16, so they also fit the 4-bit object id addressing mode of
        /// IsaAPDU.
        /// </summary>
        public struct ObjectIds
        {
            /// <summary>
            /// ISA100 UAPMO Object,
            /// Mandatory according to ISA100.11a
            /// </summary>
            public const ushort ISA100_UAPMO_OBJECT = 0x0001;

            /// <summary>
            /// ISA100 Concentrator Object
            /// Mandatory according to ISA100.11a
            /// </summary>
            public const ushort ISA100_CONCENTRATOR_OBJECT = 0x0003;

            /// <summary>
            /// ISA100 Dispersion Object
            /// Mandatory according to ISA100.11a
            /// </summary>
            public const ushort ISA100_DISPERSION_OBJECT = 0x0004;

            /// <summary>
            /// GS PV custom object, Mandatory <see cref="Obj.GSGENERIC">GSGeneric </see>
            /// Mandatory in GSGENERIC
            /// </summary>
            public const ushort ISA100_GS_CUSTOM_OBJECT = 0x0005;

            /// <summary>
            /// Methane PV object
            /// Mandatory <see cref="Gsmethane"/>
            /// </summary>
            public const ushort ISA100_GAS_METHANE_OBJECT = 0x0006;

            /// <summary>
            /// Propane PV object
            /// Mandatory <see cref="Gspropane"/>
            /// </summary>
            public const ushort ISA100_GAS_PROPANE_OBJECT = 0x0007;

            /// <summary>
            /// Gas3 PV object
            /// Mandatory <see cref="Gsgas3"/>
            /// </summary>
            public const ushort ISA100_GAS3_OBJECT = 0x0008;

            /// <summary>
            /// Temperature PV Object is a sensor that provides temperature data.
            /// This is a yet to be implemented object. 
            /// WELL...it is implemented but let us say 90% implemented.
            /// Use <see cref="Instruments.PT"/>Pressure Transmitter instead.
            /// The pressure transmitters has CapsuleTemp attribute for Temp and AbsPressure for Abs Pressure.
            /// </summary>
            public const ushort ISA100_TEMPERATURE_OBJECT = 0x0009;
        }

        public struct Objects
        {
            /// <summary>
            /// Id repeats ObjectIds.ISA100_GS_CUSTOM_OBJECT, which is 5; the two must be changed
            /// together.
            /// </summary>
            public struct ISA100_GS_CUSTOM_OBJECT
            {
                public const ushort Id = 5;
                public struct Attributes
                {
                    /// <summary>
                    /// These attribute ids are below 64, so AddAttribute writes them in the
                    /// one-octet six-bit form.
                    /// </summary>
                    public struct GS_CUSTOM_PROFI_REQUEST
                    {
                        public const ushort Id = 1;
                    }

                    public struct GS_CUSTOM_PROFI_RESPONSE
                    {
                        public const ushort Id = 2;
                    }

                    /// <summary>
                    /// Gas Specific low atomic pressure value response.
                    /// <para>See <see cref="IPvGsCustom"/>for more information.</para>
                    /// </summary>
                    public struct GS_CUSTOM_PV_TIMEST_CRC
                    {
                        public const ushort Id = 3;
                    }
                }
            }
        }
  }
}
