/*
 * Decodes the ultrasonic output message. ParsedPayload starts from the base decoding and adds a
 * Status entry holding the meas_status value as an eUltrasonicStatus. UltrasonicStatus reads that
 * entry back, or gives null when the payload is empty.
 */
using System.Collections.Generic;
using System.Linq;

using common.ServicePort.common;
using common.Utilities;

#region Error Messages

#pragma warning disable 1591

#endregion

namespace common.ServicePort.Messages
{
	public class ServicePortUltrasonicOutMessage : ServicePortMessage
	{
		private static readonly ServicePortAttribute UltrasonicOutAttribute = ServicePortAttribute.Get("ULTRASONIC_ATTRIBUTE_OUT");

		private ServicePortUltrasonicOutMessage( ServicePortAttribute attribute
		                                       , eServicePortOperation operation
		                                       , IEnumerable<byte> payLoad ) : base( attribute, operation, payLoad ) { }

		public ServicePortUltrasonicOutMessage() : base( UltrasonicOutAttribute ) { }

		public eUltrasonicStatus? UltrasonicStatus
		{
			// Each access decodes the full payload again. With no data it returns null without
			// decoding anything.
			get { return Data.Any() ? (eUltrasonicStatus?)ParsedPayload["Status"] : null; }
		}

		public override ObservableDictionary<string, object> ParsedPayload
		{
			get {
				var payload = base.ParsedPayload;
				// meas_status must be a boxed uint16_t. Its Value is cast to the status enum, so
				// the numeric code carries over unchanged.
				payload.Add( "Status", (eUltrasonicStatus)( (uint16_t)payload["meas_status"] ).Value );
				return payload;
			}
		}

		#region Constructor

		[ServicePortRegistration]
		public static void Register( ServicePortMessageTypeDictionary knownMessages )
		{
			knownMessages.Add( UltrasonicOutAttribute, delegate( ServicePortAttribute attr, eServicePortOperation op, IEnumerable<byte> payLoad )
			                                           {
				                                           return new ServicePortUltrasonicOutMessage( attr, op, payLoad );
			                                           } );
		}


		#endregion
	}
}
