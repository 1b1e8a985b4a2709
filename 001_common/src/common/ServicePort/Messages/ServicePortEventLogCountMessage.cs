/*
 * Requests and decodes the event log counters. The public constructor builds a read with no
 * payload. Replies built by the registered factory are read as three 16-bit values in order
 * (count, oldest index, latest index), all without byte reversal.
 */
using System.Collections.Generic;
using System.Linq;
using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.Messages
{
	public class ServicePortEventLogCountMessage : ServicePortMessage
	{
		private ServicePortEventLogCountMessage( ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad )
			: base( attribute, operation, payLoad ) {
			int dataOffset = 0;
			// Only a non-empty payload is decoded. The request's null payload leaves all three
			// counters at their defaults.
			if ( Data.Any() ) {
				// Each read advances dataOffset by two, so the three values come from bytes 0–1,
				// 2–3 and 4–5.
				count = Data.AsUint16( ref dataOffset, reverseBytes: false );
				oldest_index = Data.AsUint16( ref dataOffset, reverseBytes: false );
				latest_index = Data.AsUint16( ref dataOffset, reverseBytes: false );
			}
		}

		public ServicePortEventLogCountMessage() : this( ServicePortAttribute.EventLogCount, eServicePortOperation.Read, null ) { }

		#region Properties

		public uint16_t count { get; private set; }

		public uint16_t oldest_index { get; private set; }

		public uint16_t latest_index { get; private set; }

		#endregion

		[ServicePortRegistration]
		public static void Register( ServicePortMessageTypeDictionary knownMessages )
		{
			knownMessages.Add( ServicePortAttribute.EventLogCount, delegate( ServicePortAttribute attr, eServicePortOperation op, IEnumerable<byte> payLoad )
			                                                       {
				                                                       return new ServicePortEventLogCountMessage( attr, op, payLoad );
			                                                       } );
		}
	}
}
