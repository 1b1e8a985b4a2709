/*
 * Wraps a radio-modem frame carried over the service port and adds its parsed Nivis form to the
 * text output. Register maps both the received and the sent RF attribute of the HAL module to the
 * private constructor, so a decoded frame keeps the attribute it arrived with. The public
 * constructor instead always labels its data as a received publish. Parsed decodes the bytes again
 * through the Nivis factory on every access.
 */
using System.Collections.Generic;

using common.Communication.ISA100.Nivis_API;
using common.Utilities;

namespace common.ServicePort.Messages
{
	public class RadioModemMessage : ServicePortMessage
	{
		public static ServicePortAttribute RfMsgRcvdAttribute
		{
			get { return ServicePortExtensions.Get(eModuleId.MODULE_ID_HAL, "SERVICEPORT_ATTRID_RF_MSG_RCVD"); }
		}

		private static ServicePortAttribute RfMsgSentAttribute
		{
			get { return ServicePortExtensions.Get(eModuleId.MODULE_ID_HAL, "SERVICEPORT_ATTRID_RF_MSG_SENT"); }
		}

		private RadioModemMessage( ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad ) : base( attribute, operation, payLoad ) { }

		public RadioModemMessage( IEnumerable<byte> data ) : base( RfMsgRcvdAttribute, eServicePortOperation.Publish, data ) { }

		protected override string DataAsText
		{
			get {
				try {
					// Parsed is evaluated here. A frame the factory cannot parse falls into the
					// catch, which logs a warning and shows only the raw data text.
					return base.DataAsText + "\n" + Parsed;
				} catch ( System.Exception ex ) {
					 _logger.LogWarning( string.Format( "Failed to parse data {0}: {1}", Data.AsHexString( "{1}" ), ex.Message ) );
					return base.DataAsText;
				}
			}
		}

		public NivisMessage Parsed
		{
			get { return NivisMessageFactory.Create( Data ); }
		}

		[ServicePortRegistration]
		public static void Register( ServicePortMessageTypeDictionary knownMessages )
		{
			knownMessages.Add( RfMsgRcvdAttribute, delegate( ServicePortAttribute attr, eServicePortOperation op, IEnumerable<byte> payLoad )
			                                       {
				                                       return new RadioModemMessage( attr, op, payLoad );
			                                       } );
			knownMessages.Add( RfMsgSentAttribute, delegate( ServicePortAttribute attr, eServicePortOperation op, IEnumerable<byte> payLoad )
			                                       {
				                                       return new RadioModemMessage( attr, op, payLoad );
			                                       } );
		}
	}
}
