/*
 * Decodes the service-port tick message, whose first payload byte is a PublishState value.
 * TickState and IsEndOfTick both read that byte. For an empty payload they return Unknown and null
 * respectively. DataAsText turns the state into text and warns on a timeout or an unrecognised
 * value.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using common.Utilities;

namespace common.ServicePort.Messages
{
	public class ServicePortTickMessage : ServicePortSimpleAttributeMessage< byte >
	{
		private ServicePortTickMessage( ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad )
			: base( attribute, operation, payLoad )
		{
		}

		public ServicePortTickMessage() : base( ServicePortAttribute.ServicePortTick ) { }

		public PublishState TickState
		{
			get { return Data.Any() ? (PublishState)Data[0] : PublishState.Unknown; }
		}

		public bool? IsEndOfTick
		{
		    // Any nonzero byte counts as the end of a tick. publish_timeout (1) and publish_end
		    // (2) both give true, while publish_begin (0) gives false.
		    get { return Data.Any() ? ( Data[0] != 0 ) : (bool?)null; }
		}

		protected override string DataAsText
		{
			get {
				switch ( TickState )
				{
					case PublishState.publish_begin:
						return "Tick Start";
					case PublishState.publish_end:
						return "Tick End";
					case PublishState.publish_timeout:
						return "Tick End - WARNING: Publish timeout, dataset not complete!";
					default:
						// Any other byte falls here, including an empty payload, which TickState
						// maps to Unknown.
						return $"WARNING: Unknown tick state: '{Data.AsHexString("{1}")}'";
				}
			}
		}

		public enum PublishState
		{
			publish_begin,
			publish_timeout,
			publish_end,
			Unknown = 0x80
		}

		#region Constructor

		[ServicePortRegistration]
		public static void Register( ServicePortMessageTypeDictionary knownMessages )
		{
			knownMessages.Add( ServicePortAttribute.ServicePortTick, delegate( ServicePortAttribute attr, eServicePortOperation op, IEnumerable<byte> payLoad )
			                                                         {
				                                                         return new ServicePortTickMessage( attr, op, payLoad );
			                                                         } );
		}

		#endregion
	}
}
