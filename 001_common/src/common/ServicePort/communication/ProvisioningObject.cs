/*
 * Groups a tag name, network id, join key and gateway type for provisioning. The values are either
 * derived from the gateway type's defaults or given explicitly, and are read-only after
 * construction.
 */
using common.Communication;
using common.Communication.GSAP;
using common.Utilities;
using System;

namespace common.ServicePort.communication
{
    public class ProvisioningObject
    {
        /// <summary>
        /// The tag must be non-null. The network id comes from the gateway type's default and the
        /// join key from the default ISA key.
        /// </summary>
        public ProvisioningObject(string tag, eGsap.eGatewayType gwt)
        {
            if (tag == null)
            {
                throw new ArgumentNullException(nameof(tag));
            }
            this.TagName = tag;
            this.GwType = gwt;
            this.NetworkId = Gs01CommExtensionMethods.GetDefaultNetworkId(GwType);

            this.JoinKey = Gs01CommExtensionMethods.GetDefaultIsaJoinKey();


        }
        /// <summary>
        /// Every reference argument must be non-null. The arrays are stored by reference, so later
        /// changes by the caller show through the properties.
        /// </summary>
        public ProvisioningObject(string tagName, byte[] networkId, byte[] joinKey, eGsap.eGatewayType gwType)
        {
            if (tagName == null)
            {
                throw new ArgumentNullException(nameof(tagName));
            }
            if (networkId == null)
            {
                throw new ArgumentNullException(nameof(networkId));
            }
            if (joinKey == null)
            {
                throw new ArgumentNullException(nameof(joinKey));
            }

            this.TagName = tagName;
            this.GwType = gwType;
            this.NetworkId = networkId;
            this.JoinKey = joinKey;
        }

        public string TagName { get; }

        public byte[] NetworkId { get; }

        public byte[] JoinKey { get; }

        public eGsap.eGatewayType GwType { get; }

        public override string ToString()
        {
            return Utility.GetStringFromProperties(this);
        }
    }
}
