/*
 * Represents service-application messages for the boot, integrity data and sensor output
 * attributes. Register maps each of those three attributes of the service application module to a
 * factory that calls the private constructor, so incoming frames with them are decoded as this
 * class. The ParsedPayload override starts from the base decoding. When that decoding holds a
 * diag_status value, the override adds a DIAG entry giving the same value as an eWciDiag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.Messages
{
	public class ServicePortApplicationMessage : ServicePortMessage
	{
		public ServicePortApplicationMessage( IEnumerable<byte> payLoad ) : base( payLoad ) { }

		private ServicePortApplicationMessage( ServicePortAttribute attribute
		                                     , eServicePortOperation operation
		                                     , IEnumerable<byte> payLoad )
			: base( attribute, operation, payLoad ) { }

		public bool IsBootAck
		{
			// True only for an acknowledgement of the boot attribute. Here the attribute is looked
			// up by name alone, while Register looks it up with the service application module.
			get { return Attribute == ServicePortAttribute.Get( "APPLICATION_ATTRID_BOOT" ) && Operation == eServicePortOperation.Ack; }
		}

		[ServicePortRegistration]
		public static void Register( ServicePortMessageTypeDictionary knownMessages )
		{
			knownMessages.Add( ServicePortExtensions.Get( eModuleId.MODULE_ID_SERVICE_APP, "APPLICATION_ATTRID_BOOT" ),
			                   delegate(
				                   ServicePortAttribute attr
				                 , eServicePortOperation op
				                 , IEnumerable<byte> payLoad )
			                   {
				                   return new ServicePortApplicationMessage( attr
				                                                           , op
				                                                           , payLoad );
			                   } );
			knownMessages.Add( ServicePortExtensions.Get( eModuleId.MODULE_ID_SERVICE_APP, "APPLICATION_ATTRID_INTEGRITY_DATA" ),
			                   delegate(
				                   ServicePortAttribute attr
				                 , eServicePortOperation op
				                 , IEnumerable<byte> payLoad )
			                   {
				                   return new ServicePortApplicationMessage( attr
				                                                           , op
				                                                           , payLoad );
			                   } );
			knownMessages.Add( ServicePortExtensions.Get( eModuleId.MODULE_ID_SERVICE_APP, "APPLICATION_ATTRID_SENSOROUTPUT" ),
			                   delegate(
				                   ServicePortAttribute attr
				                 , eServicePortOperation op
				                 , IEnumerable<byte> payLoad )
			                   {
				                   return new ServicePortApplicationMessage( attr
				                                                           , op
				                                                           , payLoad );
			                   } );
		}

		public override ObservableDictionary<string, object> ParsedPayload
		{
			get {
				var retVal = base.ParsedPayload;
				// diag_status must be boxed as a uint32_t, or the cast throws
				// InvalidCastException. It is converted to uint and then to the enum, so the
				// numeric value carries over unchanged.
				if ( retVal.ContainsKey( "diag_status" ) ) retVal.Add( "DIAG", (eWciDiag)(uint)( (uint32_t)retVal["diag_status"] ) );
				return retVal;
			}
		}

		#region Nested type: serviceport_connect_status_t

		/// <summary>
		/// Service-port connection states, stored as 16-bit values.
		/// </summary>
		public enum serviceport_connect_status_t : ushort
		{
			NotConnected = 0xfe01,
			Connected = 0xfd02,
			ConnectedSensorOverride = 0xfc03
		}
		#endregion
	}
}
