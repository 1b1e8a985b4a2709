/*
 * Reads and reports the communication module's contract status. A request is a read with an empty
 * payload, and replies are built by the registered factory. The first payload byte is treated as a
 * set of eContractType flags, tested all together or one bit at a time. CheckAck accepts only a
 * payloadless Ack for this attribute.
 */
using System.Collections.Generic;

using common.Utilities;

namespace common.ServicePort.Messages
{
	public class ServicePortCommContractStatus : ServicePortMessage
	{
		private static readonly ServicePortAttribute MyAttribute = ServicePortExtensions.Get( eModuleId.MODULE_ID_COMMUNICATION, "ATTRID_COMM_CONTRACTSTATUS" );

		public ServicePortCommContractStatus() : this( MyAttribute, eServicePortOperation.Read, new byte[] { } ) { }

		private ServicePortCommContractStatus( ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad )
			: base( attribute, operation, payLoad ) { }

		public eContractType ContractStatus
		{
			// Needs at least one payload byte. On the empty request payload, both the getter and
			// the setter throw.
			get { return (eContractType)Data[0]; }
			set { Data[0] = (byte)value; }
		}

		public bool AllContractsOk
		{
			// True only when the byte equals both flags combined and nothing else. Any extra bit
			// makes it false, unlike the single-flag checks below, which test one bit each.
			get { return ContractStatus == (eContractType.PeriodicPublish | eContractType.ClientServer); }
		}

		public bool ContractPublishOk
		{
			get { return ( Data[ 0 ] & (byte)eContractType.PeriodicPublish ) > 0; }
		}

		public bool ContractClientServerOk
		{
			get { return ( Data[ 0 ] & (byte)eContractType.ClientServer ) > 0; }
		}

		public override ObservableDictionary<string, object> ParsedPayload
		{
			// The hex form of the status comes first, followed by the enum name in parentheses.
			get { return new ObservableDictionary<string, object> { { "Contract Status", $" {ContractStatus.ToString( "X" )} ({ContractStatus})" } }; }
		}

		public static bool CheckAck( ServicePortMessage ackMessage )
		{
			return ackMessage.Attribute == MyAttribute && ackMessage.Data.Count == 0 && ackMessage.Operation == eServicePortOperation.Ack;
		}

		[ServicePortRegistration]
		public static void Register( ServicePortMessageTypeDictionary knownMessages )
		{
			knownMessages.Add( MyAttribute, delegate( ServicePortAttribute attr, eServicePortOperation op, IEnumerable<byte> payLoad )
			                                {
				                                return new ServicePortCommContractStatus( attr, op, payLoad );
			                                } );
		}
	}
}
