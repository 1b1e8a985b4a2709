/*
 * Builds a write request on the event-log wipe attribute whose payload is the number of records to
 * wipe, appended as a 16-bit value. Register adds a factory so received frames for that attribute
 * are decoded as this type with their payload kept as is.
 */
using System.Collections.Generic;
using common.Utilities;

namespace common.ServicePort.Messages
{
	public class ServicePortEventLogWipeMessage : ServicePortMessage
	{
		private static readonly ServicePortAttribute WipeEventLogAttribute = ServicePortAttribute.Get( "EVENTLOG_ATTRID_WIPE" );

		public ServicePortEventLogWipeMessage( ushort numberOfRecordsToWipe ) : base( WipeEventLogAttribute, eServicePortOperation.Write, null )
		{
			AddUInt16( numberOfRecordsToWipe );
		}

		#region Constructors

		private ServicePortEventLogWipeMessage( ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad )
			: base( attribute, operation, payLoad ) { }

		#endregion

		[ServicePortRegistration]
		public static void Register( ServicePortMessageTypeDictionary knownMessages )
		{
			knownMessages.Add( WipeEventLogAttribute, delegate( ServicePortAttribute attr, eServicePortOperation op, IEnumerable<byte> payLoad )
			                                          {
				                                          return new ServicePortEventLogWipeMessage( attr, op, payLoad );
			                                          } );
		}
	}
}
