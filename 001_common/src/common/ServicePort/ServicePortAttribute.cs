using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using common.Utilities;

namespace common.ServicePort
{
    /// <summary>
    /// Serviceport Attribute with data schema
    /// </summary>
    public class ServicePortAttribute : IEquatable<ServicePortAttribute>, ICloneable
    {
        /// <summary>
        /// An attribute is identified by ObjectId and AttributeId only. Its C identifier, name and
        /// schemas are given explicitly or filled in lazily from a registry.
        /// </summary>
        private readonly Logger _logger = new Logger("ServicePortAttr");

        private ObservableDictionary<string, object> _properties;

        private eModuleId _objectId;
        /// <summary>
        /// Gets or sets the Object module of the attribute.
        /// </summary>
        /// <value>The object identifier.</value>
        public eModuleId ObjectId
        {
            get { return _objectId; }
            set
            {
                // Assigning the current value returns early, so an already resolved name and
                // schema survive.
                if (_objectId == value) { return; }

                _objectId = value;
                // A new identity invalidates everything taken from the registry. The next read of
                // Schema or ReadSchema looks them up again, and because _isUnknown is now true,
                // every field is overwritten.
                ClearNameAndSchema();
            }
        }

        /// <summary>
        /// Gets the module name without its 10 character prefix.
        /// </summary>
        private string ObjectName
        {
            get
            {
                try
                {
                    // Drops the first 10 characters of the enum name, so "MODULE_ID_UNKNOWN"
                    // becomes "UNKNOWN". A name of exactly 10 characters yields an empty string.
                    return ObjectId.ToString().Substring(10);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // A name shorter than 10 characters makes Substring throw, so the full name is
                    // used instead.
                    return ObjectId.ToString();
                }
            }
        }

        private byte _attributeId;
        /// <summary>
        /// Gets or sets the attribute identifier.
        /// </summary>
        /// <value>The attribute identifier.</value>
        public byte AttributeId
        {
            get { return _attributeId; }
            set
            {
                if (_attributeId == value) { return; }

                _attributeId = value;
                ClearNameAndSchema();
            }
        }

        private string _attributeIdString;
        /// <summary>
        /// Gets the attribute identifier as displayed in c code (ex: CAPACITY_ATTRIBUTE_RTF)
        /// </summary>
        public string AttributeIdString
        {
            // Falls back to the id in hex when no C identifier is stored; for example, AttributeId
            // 5 gives "0x05". The obsolete public constructor stores an empty string here, so
            // those instances never get the fallback.
            get { return _attributeIdString ?? string.Format("0x{0:X02}", AttributeId); }
        }

        private string _name;
        /// <summary>
        /// Gets the name of the attribute (ex: RTF).
        /// </summary>
        public string Name
        {
            // Falls back to AttributeIdString, so Name is never null.
            get { return _name ?? AttributeIdString; }
            private set { _name = value; }
        }

        private string _schema;
        /// <summary>
        /// Gets the schema :Data type of the attribute.
        /// If null, will be determined from the attribute registry.
        /// any "uint" will be interpreted as Little Endian.
        /// any "uint*" will be interpreted as Big Endian.
        /// like: "Name1:uint*[16],Name2:uint16,Name3:uint32*,Name4:bool,Name5:string,Name6:byte".
        /// []'s denote arrays with fixed count
        /// </summary>
        public string Schema
        {
            get
            {
                // When the registry has no entry, _schema stays null and every later read repeats
                // the lookup.
                if (_schema == null) { UpdateNameAndSchema(); }
                return _schema;
            }
            set
            {
                _schema = value;
                // A schema supplied by the caller marks the attribute as known, so a later
                // registry lookup only fills fields that are still null. Assigning null does not
                // mark it unknown again.
                if (value != null) { _isUnknown = false; }
            }
        }

        private string _readSchema;
        /// <summary>
        /// Gets the schema :Data type of the attribute, applied to data as it is read from the device.
        /// </summary>
        public string ReadSchema
        {
            get
            {
                if (_readSchema == null) { UpdateNameAndSchema(); }
                return _readSchema;
            }
            set { _readSchema = value; }
        }

        /// <summary>
        /// Defines the number of bytes to expect when writing to device.
        /// If null, it will be determined from KnownAttributes or if absent, any byte count will be considered valid.
        /// </summary>
        public int? ByteCount { get; private set; }

        private IServicePortAttributeRegistry _registry;
        private const string ReadPrefix = "RD:";
        private const string ReadWritePrefix = "RW:";

        /// <summary>
        /// Gets the schema parsed in key/value
        /// </summary>
        public ObservableDictionary<string, object> Properties
        {
            // Parsed from the schema with no data on first access, then kept from then on.
            get { return _properties ?? (_properties = Parse(null)); }
        }

        // get attribute id from attribute Name
        private static byte GetAttributeId(string attributeName)
        {
            IServicePortAttributeRegistry registry = IoC.Get<IServicePortAttributeRegistry>();
            return ServicePortAttributeRegistry.GetAttributeId(registry, attributeName);
        }

        #region Attributes Registry

        private bool _isUnknown = true;

        internal static HashSet<ServicePortAttribute> KnownAttributes
        {
            get
            {
                // When no registry is registered with IoC, a newly created
                // ServicePortAttributeRegistry350 is used on each access.
                return IoC.IsRegistered<IServicePortAttributeRegistry>()
                    ? IoC.Get<IServicePortAttributeRegistry>().KnownAttributes
                    : new ServicePortAttributeRegistry350().KnownAttributes;
            }
        }


        /// <summary>
        /// Register a new ServicePortAttribute to the registry
        /// </summary>
        /// <param name="registry"></param>
        /// <param name="objectId"></param>
        /// <param name="attributeIdString"></param>
        /// <param name="attributeId"></param>
        /// <param name="name"></param>
        /// <param name="schema"></param>
        /// <param name="byteCount"></param>
        /// <returns></returns>
        public static ServicePortAttribute RegisterAttribute(IServicePortAttributeRegistry registry, eModuleId objectId,
            string attributeIdString, byte attributeId,
            string name = null,
            string schema = null,
            int byteCount = 0)
        {
            if (registry == null)
            {
                throw new ArgumentNullException("registry");
            }
            if (registry.KnownAttributes == null)
            {
                throw new ArgumentNullException(string.Format("{0}.{1}", "registry", "KnownAttributes"));
            }

            // A missing schema becomes empty rather than null, and ReadSchema is set to empty.
            // Because neither is null and the attribute is known, UpdateNameAndSchema never
            // replaces them. An empty schema makes Parse return the bytes under "RAW".
            var attribute = new ServicePortAttribute(objectId, attributeIdString, attributeId,
                name ?? GetName(attributeIdString), schema ?? string.Empty, byteCount)
            {
                ReadSchema = string.Empty
            };

            // HashSet.Add ignores an attribute whose ObjectId and AttributeId are already present,
            // yet the new instance is returned either way.
            registry.KnownAttributes.Add(attribute);

            return attribute;
        }

        private static string GetName(string attributeIdString)
        {
            // The match is not anchored. "CAPACITY_ATTRIBUTE_RTF" gives "RTF", and
            // "SERVICEPORT_API_ATTRID_TICK" gives "TICK" because the leading word is skipped.
            // Without a match the whole string is the name, and a null argument makes Regex.Match
            // throw.
            var match = Regex.Match(attributeIdString, @"[A-Z]+_(?:ATTRID|ATTRIBUTE)_([A-Z0-9_]+)");
            return match.Success ? match.Groups[1].Value : attributeIdString;
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ServicePortAttribute" /> class.
        /// For internal use only : Attribute isn't recognized, then schema shouldn't be determined from attribute's name, but from data
        /// </summary>
        /// <param name="objectId">The module identifier.</param>
        /// <param name="attributeId">The attribute identifier.</param>
        internal ServicePortAttribute(eModuleId objectId, byte attributeId)
        {
            _objectId = objectId;
            _attributeId = attributeId;
            // The attribute stays unknown until a schema is supplied or the registry resolves it
            // by ObjectId and AttributeId.
            _isUnknown = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServicePortAttribute" /> class.
        /// for internal use only : creating unknown attribute
        /// </summary>
        internal ServicePortAttribute() : this(eModuleId.MODULE_ID_UNKNOWN, ServicePortAttributeRegistry350.SERVICEPORT_ATTRID_UNKNOWN) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServicePortAttribute"/> class.
        /// for internal use only : creating fully specified attribute
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <param name="attributeIdString">The attribute identifier string.</param>
        /// <param name="attributeId">The attribute identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="schema">The schema.</param>
        /// <param name="byteCount">The byte count.</param>
        /// <exception cref="System.ArgumentNullException">
        /// attributeIdString
        /// or
        /// name
        /// or
        /// schema
        /// </exception>
        internal ServicePortAttribute(eModuleId objectId, string attributeIdString, byte attributeId,
            string name, string schema, int byteCount = 0)
            : this(objectId, attributeId)
        {
            // Empty strings are accepted here; only null is rejected.
            if (attributeIdString == null) { throw new ArgumentNullException("attributeIdString"); }
            if (name == null){throw new ArgumentNullException("name");}
            if (schema == null){throw new ArgumentNullException("schema");}

            _attributeIdString = attributeIdString;
            Name = name;
            // Goes through the setter, so a non-null schema also clears _isUnknown.
            Schema = schema;
            ByteCount = byteCount;
            _isUnknown = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServicePortAttribute" /> class.
        /// </summary>
        /// <param name="objectId">The module identifier.</param>
        /// <param name="attributeId">The attribute identifier.</param>
        /// <param name="name">The attribute name, or Service Port attribute identifier (ex: CAPACITY_ATTRIBUTE_RTF)</param>
        /// <param name="schema">Attribute's schema.</param>
        [Obsolete("Will become internal")]
        public ServicePortAttribute(eModuleId objectId, byte attributeId, string name, string schema)
            : this(objectId, string.Empty, attributeId, name, schema, 0)
        {
        }

        /// <summary>
        /// Updates the name and schema from the specified registry.
        /// </summary>
        /// <param name="registry">The registry; if null, the previous or default registry is used.</param>
        public void UpdateNameAndSchema(IServicePortAttributeRegistry registry = null)
        {

            // The registry is chosen once and remembered: the argument first, then the one used
            // before, then the default.
            _registry = registry ?? _registry ?? ServicePortAttributeRegistry.GetDefaultRegistry();

            var registredAttribute = ServicePortAttributeRegistry.GetAttribute(_registry, ObjectId, AttributeId);

            if (registredAttribute != null)
            {
                // An unknown attribute takes every field from the registry entry. A known one
                // keeps what it has and only fills nulls.
                if (_isUnknown || _attributeIdString == null)
                    _attributeIdString = registredAttribute.AttributeIdString;
                if (_isUnknown || _name == null)
                    _name = registredAttribute.Name;
                if (_isUnknown || _schema == null)
                    _schema = registredAttribute.Schema;
                if (_isUnknown || _readSchema == null)
                    _readSchema = registredAttribute.ReadSchema;

                // If no entry is found, nothing changes, including _isUnknown.
                _isUnknown = false;
            }
        }

        /// <summary>
        /// Clears the name and schema.
        /// </summary>
        private void ClearNameAndSchema()
        {
            _isUnknown = true;
            _attributeIdString = null;
            _name = null;
            _schema = null;
            _readSchema = null;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Prints the module in hex (at least two digits), then its name without the
            // 10-character prefix, left-aligned in 10 columns. The attribute id in hex and the
            // name follow, formatted the same way.
            return string.Format("0x{0:X02}-{1,-10}-0x{2:X02}({3,-10})", (uint) ObjectId,
                ObjectName.Truncate(10), AttributeId, Name.Truncate(10));
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(ServicePortAttribute other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Name and schemas play no part in equality, and GetHashCode hashes the same two
            // fields (ObjectId times 397, XOR AttributeId). Both fields are settable, so never
            // change either while the instance sits in a HashSet such as KnownAttributes, or
            // lookups will use a different hash than the one it was stored under.
            return ObjectId == other.ObjectId && AttributeId == other.AttributeId;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The types must match exactly, so through this overload a derived instance never
            // equals a base one.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ServicePortAttribute) obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyMemberInGetHashCode
            return ((int) (uint) ObjectId*397) ^ AttributeId.GetHashCode();
            // ReSharper restore NonReadonlyMemberInGetHashCode
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // Keeps the same ObjectId, so the clone equals this instance.
            return Clone(ObjectId);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <param name="objectId">The module identifier.</param>
        /// <returns>A new object that is a copy of this instance.</returns>
        public ServicePortAttribute Clone(eModuleId? objectId)
        {
            // Reading Schema here may trigger a registry lookup. If it still yields null, the
            // constructor throws ArgumentNullException. ReadSchema and ByteCount are set after
            // construction because the constructor does not take ReadSchema.
            return new ServicePortAttribute(objectId ?? ObjectId, AttributeIdString, AttributeId, Name, Schema)
            {
                ReadSchema = ReadSchema,
                ByteCount = ByteCount
            };
        }

        /// <summary>
        /// Implements the ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(ServicePortAttribute left, ServicePortAttribute right)
        {
            // Static object.Equals is true when both are null and false when only one is.
            // Otherwise it calls left.Equals(object).
            return Equals(left, right);
        }

        /// <summary>
        /// Implements the !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(ServicePortAttribute left, ServicePortAttribute right)
        {
            return !Equals(left, right);
        }

        #region known attributes

        private static IServicePortAttributeRegistry Registry
        {
            // Resolved on each access, so every static accessor below follows the current default
            // registry.
            get { return ServicePortAttributeRegistry.GetDefaultRegistry(); }
        }

        public static ServicePortAttribute AllAttributesForModule(eModuleId moduleId)
        {
            return ServicePortAttributeRegistry.GetAttribute(Registry, moduleId, ServicePortAttributeRegistry350.SERVICEPORT_ATTRID_ALL);
        }

        public static ServicePortAttribute ListAttributesForModule(eModuleId moduleId)
        {
            return ServicePortAttributeRegistry.GetAttribute(Registry, moduleId, ServicePortAttributeRegistry350.SERVICEPORT_ATTRID_LIST_ATTRIBUTES);
        }

        public static ServicePortAttribute ListAttributes
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry,  eModuleId.MODULE_ID_UNKNOWN, ServicePortAttributeRegistry350.SERVICEPORT_ATTRID_LIST_ATTRIBUTES); }
        }

        public static ServicePortAttribute UartSubscribe
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "SERVICEPORT_UART_ATTRID_SUBSCRIBE"); }
        }

        public static ServicePortAttribute ListModules
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "SERVICEPORT_API_ATTRID_MODULES"); }
        }

        public static ServicePortAttribute SysClk
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "SYSCLK_ATTRIBUTE_RTC_SECOND"); }
        }

        public static ServicePortAttribute ServicePortTick
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "SERVICEPORT_API_ATTRID_TICK"); }
        }
        
        public static ServicePortAttribute BootComplete
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "SERVICEPORT_API_ATTRID_BOOT"); }
        }

        public static ServicePortAttribute BootLoaderReady
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "BOOTLOADER_ATTRIBUTE_READY"); }
        }

        public static ServicePortAttribute VersionAttribute
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "APPLICATION_ATTRID_VERSION"); }
        }

        public static ServicePortAttribute AppReset
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "APPLICATION_ATTRID_RESET"); }
        }

        public static ServicePortAttribute OverrideServiceportConnectState
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "SERVICEPORT_UART_ATTRID_OVERRIDE"); }
        }

        [Obsolete("Use GetMac(Version)")]
        public static ServicePortAttribute Mac34
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "APPLICATION_ATTRID_MAC"); }
        }

        [Obsolete("Use GetMac(Version)")]
        public static ServicePortAttribute Mac
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "ATTRID_COMM_MAC"); }
        }

        public static ServicePortAttribute GetMac(Version version)
        {
            // Versions from 3.0 up to, but excluding, 3.5.1 use the older id. For example, 3.4 and
            // 3.5 give Mac34, while 2.9 and 3.5.1 give Mac.
            return version >= new Version(3, 0) && version < new Version(3, 5, 1)
                ? Mac34
                : Mac;
        }

        public static ServicePortAttribute HwId
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "APPLICATION_ATTRID_HWID"); }
        }

        public static ServicePortAttribute CalReset
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "SENSOR_ATTRID_CALINIT"); }
        }

        public static ServicePortAttribute SensorOutput
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "SENSOR_ATTRID_OUTPUT"); }
        }

        public static ServicePortAttribute SensorOpMode
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "SENSOR_ATTRID_OPMODE"); }
        }

        public static ServicePortAttribute SensorOpState
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "SENSOR_ATTRID_OPSTATE"); }
        }

        public static ServicePortAttribute OpticalOut
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "OPTICAL_ATTRID_OUT"); }
        }

        [Obsolete("Use OPTICAL_ATTRID_OUT")]
        public static ServicePortAttribute OpticalDiag
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "OPTICAL_ATTRIBUTE_DIAG"); }
        }

        [Obsolete("Use OPTICAL_ATTRID_OUT")]
        public static ServicePortAttribute OpticalPpm0
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "OPTICAL_ATTRIBUTE_GAS_C_PPM_0"); }
        }

        [Obsolete("Use OPTICAL_ATTRID_OUT")]
        public static ServicePortAttribute OpticalPv0
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "OPTICAL_ATTRIBUTE_GAS_PV_0"); }
        }

        [Obsolete("Use OPTICAL_ATTRID_OUT")]
        public static ServicePortAttribute OpticalTimestamp
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "OPTICAL_ATTRIBUTE_TIMESTAMP"); }
        }

        public static ServicePortAttribute UltrasonicInternals
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "ULTRASONIC_ATTRIBUTE_INTERNALS"); }
        }

        public static ServicePortAttribute UltrasonicOut
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "ULTRASONIC_ATTRIBUTE_OUT"); }
        }

        public static ServicePortAttribute UltrasonicWindowCenter
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "ULTRASONIC_ATTRIBUTE_WINDOW_CENTER"); }
        }

        public static ServicePortAttribute UltrasonicWindowHalfWidth
        {
            get{return ServicePortAttributeRegistry.GetAttribute(Registry, "ULTRASONIC_ATTRIBUTE_WINDOW_HALFWIDTH");}
        }

        public static ServicePortAttribute IgnoreHwError
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "INTEGRITY_ATTRIBUTE_IGNORE_HW_ERROR"); }
        }

        public static ServicePortAttribute Panic
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "SERVICEPORT_ATTRID_PANIC"); }
        }

        public static ServicePortAttribute ModemRecv
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "SERVICEPORT_ATTRID_RF_MSG_RCVD"); }
        }

        public static ServicePortAttribute ModemSent
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "SERVICEPORT_ATTRID_RF_MSG_SENT"); }
        }

        public static ServicePortAttribute CommunicationProvisionInfo
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "ATTRID_COMM_PROVISION"); }
        }

        public static ServicePortAttribute RXdiag
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "ATTRID_COMM_RX_DIAG"); }
        }

        public static ServicePortAttribute CommJoinStatus
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "ATTRID_COMM_JOINSTATUS"); }
        }

        public static ServicePortAttribute CommContractStatus
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "ATTRID_COMM_CONTRACTSTATUS"); }
        }

        public static ServicePortAttribute CommProvisionStatus
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "ATTRID_COMM_PROVISION_STATE"); }
        }

        public static ServicePortAttribute CommFactoryDefault
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "ATTRID_COMM_FACTORYDEFAULT"); }
        }

        public static ServicePortAttribute CommFappInit
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "ATTRID_COMM_F_APP_INIT"); }
        }

        public static ServicePortAttribute CommConfigGatewayType
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "ATTRID_COMM_GATEWAY"); }
        }

        public static ServicePortAttribute EventLogCount
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "EVENTLOG_ATTRID_COUNT"); }
        }

        public static ServicePortAttribute EventLogEntry
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "EVENTLOG_ATTRID_ENTRY"); }
        }

        public static ServicePortAttribute BootLoaderReset
        {
            get { return ServicePortAttributeRegistry.GetAttribute(Registry, "BOOTLOADER_ATTRIBUTE_RESET"); }
        }

        #endregion

        #region Data parser

        /// <summary>
        /// Parse the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>key/value set of parsed data</returns>
        public ObservableDictionary<string, object> Parse(IReadOnlyList<byte> data)
        {
            var properties = new ObservableDictionary<string, object>();
            try
            {
                // Without a schema the bytes are returned unparsed under "RAW", and null data
                // becomes an empty list.
                if (string.IsNullOrEmpty(Schema))
                {
                    properties.Add("RAW", data ?? new List<byte>());
                }
                else
                {
                    var offset = 0;
                    var hasReadSchema = !string.IsNullOrEmpty(ReadSchema);
                    // The writable part is parsed first and moves offset past the bytes it
                    // consumed.
                    CodeParser.ParseSchema(data, Schema, properties, ref offset, "");
                    if (hasReadSchema)
                    {
                        // parse read-only data when there is no data or some remains after the writable part
                        if (data == null || data.Count > offset)
                        {
                            // Read-only keys get the "RD:" prefix. For example, if the writable
                            // part used 4 of 6 bytes, the remaining 2 are parsed with ReadSchema.
                            CodeParser.ParseSchema(data, ReadSchema, properties, ref offset, ReadPrefix);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Entries parsed before the failure stay in properties, and "RAW" is added next to
                // them, so the result can hold both.
                _logger.LogWarning("Failed to parse attribute {0}. data was {1}. Schema:{2}. Error:{3}",
new object[] { this, data.AsHexString("{1}"), Schema, ex });
                
                // fallback to raw data
                properties.Add("RAW", data ?? new List<byte>());
            }
            return properties;
        }

        /// <summary>
        /// Gets the properties depending on operation (read or write).
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <returns></returns>
        public IEnumerable<KeyValuePair<string, object>> GetProperties(Messages.eServicePortOperation operation)
        {
            // Without a read schema every property applies. Writes skip "RD:" keys, and reads keep
            // only "RD:" and "RW:" keys, so unprefixed writable entries are left out of reads.
            return string.IsNullOrEmpty(ReadSchema)
                ? Properties
                : operation != Messages.eServicePortOperation.Read
                    ? Properties.Where(p => !p.Key.StartsWith(ReadPrefix))
                    : Properties.Where(p => p.Key.StartsWith(ReadPrefix) || p.Key.StartsWith(ReadWritePrefix));
        }

        public string DataAsText(IReadOnlyList<byte> data)
        {
            // Enumerable.Any throws on null, so data must not be null. Empty data is printed as
            // hex without parsing.
            if (string.IsNullOrEmpty(Schema) || !data.Any())
            {
                return data.AsHexString("{1}");
            }

            var sb = new StringBuilder();

            // Produces comma-separated "key:value" pairs, for example "A:1,B:2".
            foreach (var property in Parse(data))
            {
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.AppendFormat("{0}:", property.Key);
                sb.Append(FormatValue(property.Value));
            }
            return sb.ToString();
        }

        public static string FormatValue(object value)
        {
            var sb = new StringBuilder();
            // Byte and uint8_t sequences print as hex. Checking them and strings before the
            // general IEnumerable branch keeps them from being split into separate items, since
            // strings enumerate chars.
            var bytes = value as IEnumerable<byte>;
            var uint8s = value as IEnumerable<common.uint8_t>;
            if (uint8s != null) { bytes = uint8s.Select(uint8 => (byte) uint8); }

            if (bytes != null)
            {
                sb.Append(bytes.AsHexString("{1}"));
            }
            else if (value is string)
            {
                sb.Append(value);
            }
            else
            {
                var dict = value as IDictionary<string, object>;
                var enumerable = value as IEnumerable;
                // Dictionaries are tested before IEnumerable because they are enumerable too.
                // Nested values recurse, so {A:1, B:[1,2]} gives "[A:1,B:1,2]".
                if (dict != null)
                {
                    sb.Append("[");
                    var propertyValues = dict.Keys.Select(key => string.Format("{0}:{1}", key, FormatValue(dict[key])));
                    sb.Append(string.Join(",", propertyValues));
                    sb.Append("]");
                }
                else if (enumerable != null)
                {
                    sb.Append(string.Join(",", enumerable.Cast<object>().Select(FormatValue)));
                }
                else
                {
                    // A null value falls through to here and appends nothing.
                    sb.Append(value);
                }
            }
            return sb.ToString();
        }

        public bool IsMac()
        {
            // Compared by ObjectId and AttributeId against both MAC entries, whatever the firmware
            // version.
            return this == Mac || this == Mac34;
        }

        public bool IsFParam
        {
            get
            {
                // The FParam id is resolved through IoC on every call.
                return this.ObjectId == eModuleId.MODULE_ID_COMMUNICATION_CONFIG
                    && this.AttributeId == GetAttributeId("ATTRID_COMM_FPARAM");
            }
        }

        [Obsolete]
        public static ServicePortAttribute Get(string moduleId, string attributeId)
        {
            return ServicePortAttributeRegistry.GetAttribute(Registry, moduleId, attributeId, true);
        }

        public static ServicePortAttribute Get(string attributeId)
        {
            return ServicePortAttributeRegistry.GetAttribute(Registry, attributeId);
        }

        public static bool IsLogAttribute(byte attributeId)
        {
            // Only the attribute id is compared; the module is ignored.
            return attributeId == ServicePortAttributeRegistry350.SERVICEPORT_ATTRID_LOG;
        }

        #endregion
    }
}
