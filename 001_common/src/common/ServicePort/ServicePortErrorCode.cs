/*
 * Wraps a one-byte service port error value, optionally tied to a module, and keeps a static table
 * of descriptions keyed by module and value. Each constructor given a description registers it, so
 * the predefined codes fill the table during static initialization. GetDescription and ToString
 * read from it, and implicit byte conversions let codes be combined with | and compared as bytes.
 */
namespace common.ServicePort
{
    using System;
    using System.Collections.Generic;

    public class ServicePortErrorCode : IEquatable<ServicePortErrorCode>
    {
        /// <summary>
        /// This must stay declared above the predefined codes, because static fields initialize in
        /// text order and their constructors add to it. Add throws on a repeated module and value
        /// pair.
        /// </summary>
        private static readonly Dictionary<Tuple<eModuleId, byte>, string> KnownErrorCodes = new Dictionary<Tuple<eModuleId, byte>, string>();

        /// <summary>
        /// Codes are equal when value and module id match. When either module id is null or zero,
        /// only values count. Example: a code 5 without a module equals code 5 of any module, but
        /// code 5 for two different modules differs.
        /// </summary>
        public bool Equals(ServicePortErrorCode other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;

            if (Value == other.Value && (ObjectId == other.ObjectId))
            {
                return true;
            }
            if ((ObjectId ?? 0) != 0 && (other.ObjectId ?? 0) != 0)
            {
                return false;
            }

            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ServicePortErrorCode)obj);
        }

        public override int GetHashCode()
        {
            // a code without a module id equals the codes of the same value with one, so only the value may be hashed
            return Value.GetHashCode();
        }

        /// <summary>
        /// object.Equals deals with null on either side before calling the virtual Equals.
        /// </summary>
        public static bool operator ==(ServicePortErrorCode left, ServicePortErrorCode right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ServicePortErrorCode left, ServicePortErrorCode right)
        {
            return !Equals(left, right);
        }

        #region error codes

        public static readonly ServicePortErrorCode SERVICEPORT_API_OK = new ServicePortErrorCode(0, "API_OK");
        public static readonly ServicePortErrorCode SERVICEPORT_API_ERR = new ServicePortErrorCode(1, "API_ERR");
        public static readonly ServicePortErrorCode SERVICEPORT_API_ERR_NO_INTERFACE = new ServicePortErrorCode(2, "API_ERR_NO_INTERFACE");
        public static readonly ServicePortErrorCode SERVICEPORT_API_ERR_MESSAGE_FORMAT = new ServicePortErrorCode(3, "API_ERR_MESSAGE_FORMAT");
        public static readonly ServicePortErrorCode SERVICEPORT_API_ERR_MESSAGE_IS_NULL = new ServicePortErrorCode(4, "API_ERR_MESSAGE_IS_NULL");
        public static readonly ServicePortErrorCode SERVICEPORT_API_ERR_RESPONSE_FAILURE = new ServicePortErrorCode(5, "API_ERR_RESPONSE_FAILURE");
        public static readonly ServicePortErrorCode SERVICEPORT_API_TOO_MANY_SUBSCRIPTIONS = new ServicePortErrorCode(6, "API_TOO_MANY_SUBSCRIPTIONS");
        public static readonly ServicePortErrorCode SERVICEPORT_API_NO_SUBSCRIBERS = new ServicePortErrorCode(7, "API_NO_SUBSCRIBERS");

        public static readonly ServicePortErrorCode SERVICEPORT_INTERFACE_ERR = new ServicePortErrorCode(64, "INTERFACE_ERR");
        /// <summary>
        /// 129 ORed with INTERFACE_ERR's 64 gives 193 (0xC1). The cast and the | build unregistered
        /// codes, and only the outer constructor records the description under 193. The next two
        /// lines give 194 and 195.
        /// </summary>
        public static readonly ServicePortErrorCode SERVICEPORT_INTERFACE_ERR_ATTR_ID = new ServicePortErrorCode((ServicePortErrorCode)(byte)129 | SERVICEPORT_INTERFACE_ERR, "INTERFACE_ERR_ATTR_ID");
        public static readonly ServicePortErrorCode SERVICEPORT_INTERFACE_ERR_OPERATION = new ServicePortErrorCode((ServicePortErrorCode)(byte)130 | SERVICEPORT_INTERFACE_ERR, "INTERFACE_ERR_OPERATION");
        public static readonly ServicePortErrorCode SERVICEPORT_INTERFACE_ERR_PAYLOAD = new ServicePortErrorCode((ServicePortErrorCode)(byte)131 | SERVICEPORT_INTERFACE_ERR, "INTERFACE_ERR_PAYLOAD");

        #endregion
        #region properties

        public eModuleId? ObjectId { get; set; }

        public byte Value { get; set; }

        #endregion
        #region construction

        /// <summary>
        /// Registers descriptions under MODULE_ID_UNKNOWN, which serves as every module's fallback.
        /// </summary>
        public ServicePortErrorCode(byte value, string description = null)
        {
            Value = value;
            if (!String.IsNullOrEmpty(description))
            {
                KnownErrorCodes.Add(new Tuple<eModuleId, byte>(eModuleId.MODULE_ID_UNKNOWN, value), description);   
            }
        }

        /// <summary>
        /// Chains without the description, so nothing goes under MODULE_ID_UNKNOWN. Here an empty
        /// string is still registered.
        /// </summary>
        public ServicePortErrorCode(eModuleId objectId, byte value, string description = null)
            : this(value)
        {
            ObjectId = objectId;
            if (description != null)
            {
                KnownErrorCodes.Add(new Tuple<eModuleId, byte>(objectId, value), description);
            }
        }

        #endregion
        #region methods

        /// <summary>
        /// Looks up the given module, else the code's own, else MODULE_ID_UNKNOWN. It then falls
        /// back to the module-less entry, then to "Unknown".
        /// </summary>
        public static string GetDescription(ServicePortErrorCode code, eModuleId? objectId = null)
        {
            try
            {
                return KnownErrorCodes[new Tuple<eModuleId, byte>(objectId ?? code.ObjectId ?? eModuleId.MODULE_ID_UNKNOWN, code)];
            }
            catch (KeyNotFoundException)
            {
                try
                {
                    return KnownErrorCodes[new Tuple<eModuleId, byte>(eModuleId.MODULE_ID_UNKNOWN, code)];
                }
                catch (KeyNotFoundException)
                {
                    return "Unknown";
                }
            }
        }
        
        #endregion
        #region overloads

        public static implicit operator ServicePortErrorCode(byte value)
        {
            return new ServicePortErrorCode(value);
        }

        public static implicit operator byte(ServicePortErrorCode value)
        {
            return value.Value;
        }

        public static ServicePortErrorCode operator |(ServicePortErrorCode value1,byte value2)
        {
            return (ServicePortErrorCode)((byte)value1 | value2);
        }

        /// <summary>
        /// Value 193 gives INTERFACE_ERR_ATTR_ID(0xC1).
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}(0x{1:X02})", GetDescription(this), Value);
        }

        #endregion
    }
}
