/*
 * Requests and decodes the list of modules present. The read request has no payload. In a decoded
 * reply, each nonzero byte is taken as an eModuleId, and ParsedPayload exposes that list.
 * AsObjectIdAckResponse picks a list-modules acknowledgement out of a general message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using common.Utilities;

namespace common.ServicePort.Messages
{
	public class ServicePortListModulesMessage : ServicePortMessage
	{
		public ServicePortListModulesMessage( ServicePortAttribute attribute
		                                    , eServicePortOperation operation
		                                    , IEnumerable<byte> payLoad ) : base( attribute, operation, payLoad )
		{
			// Any attribute other than ListModules throws NotSupportedException.
			if ( Attribute != ServicePortAttribute.ListModules ) throw new NotSupportedException( "Created ServicePortBootMessage for {0}".SafeStringFormat( Attribute ) );

			Modules = new List<eModuleId>();
			// Zero bytes are skipped. For example, bytes 03 00 05 give two modules, 3 and 5, in
			// that order.
			foreach ( var b in Data.Where( b => ( b != 0x00 ) ) )
			{
				Modules.Add( (eModuleId)b );
			}
		}

		public ServicePortListModulesMessage()
			: this( ServicePortAttribute.ListModules, eServicePortOperation.Read, null ) { }

		public List<eModuleId> Modules { get; private set; }

		public override ObservableDictionary<string, object> ParsedPayload
		{
			get {
				return new ObservableDictionary<string, object>
				          {
					          {"module_ids",Modules }
				          };
			}
		}

		public static ServicePortListModulesMessage AsObjectIdAckResponse( ServicePortMessage msg )
		{
			var objIdAck = msg as ServicePortListModulesMessage;
			// Returns the message itself only when it is of this type and its operation is Ack. A
			// null message, another type or another operation yields null.
			return ( objIdAck == null ) || ( objIdAck.Operation != eServicePortOperation.Ack )
				       ? null
				       : objIdAck;
		}

		#region Constructor

		[ServicePortRegistration]
		public static void Register( ServicePortMessageTypeDictionary dict )
		{
			dict.Add( ServicePortAttribute.ListModules, delegate( ServicePortAttribute attr, eServicePortOperation op, IEnumerable<byte> payLoad )
			                                            {
				                                            return new ServicePortListModulesMessage( attr, op, payLoad );
			                                            } );
		}

		#endregion
	}
}
