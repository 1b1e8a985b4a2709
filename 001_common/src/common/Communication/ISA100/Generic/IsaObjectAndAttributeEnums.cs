namespace common.Communication.ISA100.Generic
{
 
    /// <summary>
    /// Four forms fill two bits, 0 to 3; the three six-bit forms differ only in how many indexes
    /// follow.
    /// </summary>
    public enum eAttributeForm : byte
    {
        sixBitNoIndex = 0,
        sixBit1Index = 1,
        sixBit2Index = 2,
        twelveBit = 3
    }

    public enum eIndexForm : byte
    {
        NoIndex = 0,
        SingleIndex = 1,
        DoubleIndex = 2,
        LongFormReservedForFuture = 3,
        /// <summary>
        /// Null = 0xFF lies outside the two-bit range 0 to 3, so it marks no form rather than an
        /// encodable one.
        /// </summary>
        Null = 0xFF
    }

    public enum eCustomAttr : byte
    {
        PsRequest = 1,
        PsResponseFloat = 2,
        Extended = 3,
        PsResponseInteger = 4
    }

    /// <summary>
    /// Byte codes with gaps: 5 to 7, 11 to 0x3F, 0x44 to 0x66, 0x6F, 0x70 and 0x73 to 0x77 have no
    /// member, so casting those gives unnamed values.
    /// </summary>
    public enum eUapmoAttr : byte
    {
        version = 1,
        state = 2,
        ResetCommand = 3,
        MaxRetries = 4,
        NumObjects = 8,
        ObjectIdAndType = 9,
        StaticRevLevel = 10,
        IdentNumber = 0x40,
        STKVersion = 0x41, // 65
        DTKVersion = 0x42, // 66
        DiagStatus = 0x43, // 67
        EnergyLeftMirror = 0x67, // 103
        /// <summary>
        /// see <see cref="Gs01Diag"/>
        /// </summary>
        GS01Detailed1 = 0x68, // 104
        /// <summary>
        /// see <see cref="Gs01Diag"/>
        /// </summary>
        GS01Detailed2 = 0x69, // 105
        /// <summary>
        /// see <see cref="Gs01Diag"/>
        /// </summary>
        GS01DiagCount = 0x6A, //106
        /// <summary>
        /// see <see cref="Gs01Diag"/>
        /// </summary>
        GS01DiagSnapshot = 0x6B, //107
        /// <summary>
        /// see <see cref="Gs01Diag"/>
        /// </summary>
        GS01DiagHourly = 0x6C, //108
        /// <summary>
        /// see <see cref="Gs01Diag"/>
        /// </summary>
        GS01DiagDaily = 0x6D, //109
        /// <summary>
        /// see <see cref="Gs01Diag"/>
        /// </summary>
        GS01DiagMonthly = 0x6E, //110
        /// <summary>
        /// see <see cref="Gs01Diag"/>
        /// </summary>
        GS01ClockStatus = 0x71, //113
        /// <summary>
        /// see <see cref="Gs01Diag"/>
        /// </summary>
        GS01BlindspotSettings = 0x72, //114

        #region ISA100.GS-17-001 SimulationMode
        SimulationDiagStatus = 0x78, //120
        RadioSimulation = 0x79, //121
        SerialNumber = 0x7A, //122
        #endregion
    }

    /// <summary>
    /// Attributes for the Analog Input Object.
    /// Spec ISA100.11a Part 3.8 pp 14 of 105
    /// </summary>
    public enum eAnalogInputAttr : byte
    {
        /// <summary>
        /// (normal response format) (PV in given scaling)
        /// </summary>
        Value = 0x01, 
        Mode = 0x02,
        /// <summary>
        /// (normal response format) (u32/float indicated by lower/upper octet halves)
        /// </summary>
        Scale = 0x04,
        /// <summary>
        /// The tag description is preferably the tag number. It serves no particular use by the
        /// device, and serves as an aid to maintenance by being associated with other documentation and
        /// wiring information. Contains print-able ASCII coded symbols
        /// according to ISA100.3 32 byte
        /// </summary>
        TagDescription = 0x001A, //26
        /// <summary>
        /// The read-only tag uses its own code, 101, apart from the writable TagDescription at 26.
        /// </summary>
        TagDescription_ReadOnly = 0x0065, //101
    }

    /// <summary>
    /// Shares names with eConcentratorAttr but not numbers: ContractInfo takes 3 there, so
    /// MaxPublishableObjects is 3 here but 4 in the concentrator, and the later members shift by
    /// one too.
    /// </summary>
    public enum eDispersionAttr : byte
    {
        EndpointVersion = 0x01,
        EndpointData = 0x02,
        MaxPublishableObjects = 0x03,
        ActualPublishingObjects = 0x04,
        ObjectAttributeIndexAndSize = 0x05
        //12-127	reserved for future standardization
    }

    public enum eConcentratorAttr : byte
    {
        EndpointVersion = 0x01,
        EndpointData = 0x02,
        ContractInfo = 0x03,
        MaxPublishableObjects = 0x04,
        ActualPublishingObjects = 0x05,
        ObjectAttributeIndexAndSize = 0x06
        // 14-127 All others are reserved for future standardization.
    }

    /// <summary>
    /// Only SfcSuccess is 0. Codes 9 to 11, 13, 16 to 33 and 35 to 127 have no member, and 0x80 is
    /// the one marked ZalleNo specific.
    /// </summary>
    public enum eServiceFeedbackcode : byte
    {
        /// <summary>
        /// Service request completed successfully
        /// </summary>
        SfcSuccess = 0x00,

        /// <summary>
        /// Service request failed
        /// </summary>
        SfcFailure = 0x01,

        /// <summary>
        /// The OBJECT ID is valid but the service request failed because of some other reason reported as part of the
        /// RESPONSE DATA
        /// </summary>
        SfcOther = 0x02,

        /// <summary>
        /// An argument in the request was invalid for some reason related to the network’s operating condition.
        /// </summary>
        SfcInvalidArgument = 0x03,

        /// <summary>
        /// The object (OBJECT ID) that was targeted for the service request is not supported in the device.
        /// testing comm STK recommends to using instead 5 SfcInvalidObjectid
        /// </summary>
        SfcInvalidObjectid = 0x04,

        /// <summary>
        /// The service specified in the request is not supported in the device.
        /// </summary>
        SfcInvalidService = 0x05,

        /// <summary>
        /// The object ID was valid but the attribute specified in the request is not supported in the device.
        /// </summary>
        SfcInvalidAttribute = 0x06, //6

        /// <summary>
        /// The attribute was valid but does not have a particular element defined in the INDEX FIELD of the request.
        /// </summary>
        SfcInvalidElementIndex = 0x07,

        /// <summary>
        /// The object ID and attribute were valid but the requested service can not be executed because the attribute
        /// value is fixed and can not be modified.
        /// </summary>
        SfcReadonlyAttribute = 0x08, //8 testing comm STK recommends to using 5 SfcInvalidObjectid instead

        /// <summary>
        /// 12	The service request was valid but the data value specified in the DATA FIELD is not applicable to the specified
        /// object and attribute.
        /// </summary>
        SfcInvalidValue = 0x0C,

        SfcInvalidSize = 0x0E, //14
         
        /// <summary>
        /// The service request was valid but the data value specified in the DATA FIELD is not applicable to the specified
        /// object and attribute.
        /// </summary>
        SfcIncompatAttribute = 0x0F, //15

        /// <summary>
        /// Service operation was accepted; the response is on the publishing service. Currently used for the Tunnel
        /// service when the response is on the Publishing service. Currently this code is unused as the Tunnel service is
        /// currently pipe base 
        /// </summary>
        SfcOperationAccepted = 0x22, //34 

        ///ZalleNo Specific
        /// <summary>
        /// ISA100.GS-16-01
        /// Value for OpenZalleNo - Download and calibration to STK
        /// Used for GS01 nodes only
        /// </summary>
        SfcGSNotYetImplemented = 0x80
    }

    /// <summary>
    /// Null = 0 keeps an unset field from matching a real object; 2 has no member, and the last two
    /// jump to 0xDD and 0xEE.
    /// </summary>
    public enum eIsaZalleNoObjectIds : byte
    {
        Null = 0x00,
        UAPMO = 0x01,
        Concentrator = 0x03,
        Dispersion = 0x04,
        /// <summary>
        /// see <see cref="Gs01Specific.Objects.ISA100_GS_CUSTOM_OBJECT"/>
        /// </summary>
        Custom = 0x05, 
        PvMethane = 0x06,
        PvPropane = 0x07,
        PvGasPpm = 0x08,
        PvTemperature = 0x09,
        PvGeneric = 0xDD, //221,
        TimingPacket = 0xEE //238
    }

   /// <summary>
   /// A struct of byte constants rather than an enum, so values compare with raw bytes without a
   /// cast and no instance is needed.
   /// </summary>
   public struct eDeviceType
   {
      public const byte Io = 0x01;
      public const byte Wireless = 0x03;
   }
}
