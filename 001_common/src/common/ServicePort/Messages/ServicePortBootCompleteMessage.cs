/*
 * Models the boot-complete service-port message. Both the parsing constructor and the
 * parameterless read-request constructor pass through the attribute check. Register maps
 * BootComplete to the parsing constructor, so received frames with that attribute become this
 * type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using common.Utilities;

namespace common.ServicePort.Messages
{
	public class ServicePortBootCompleteMessage : ServicePortMessage
	{
		public ServicePortBootCompleteMessage( ServicePortAttribute attribute
		                                     , eServicePortOperation operation
		                                     , IEnumerable<byte> payLoad ) : base( attribute, operation, payLoad )
		{
			// Passing any attribute other than BootComplete throws NotSupportedException, and the
			// message names the attribute that was passed.
			if ( Attribute != ServicePortAttribute.BootComplete ) throw new NotSupportedException( "Created ServicePortBootMessage for {0}".SafeStringFormat( Attribute ) );
		}

		public ServicePortBootCompleteMessage()
			: this( ServicePortAttribute.BootComplete, eServicePortOperation.Read, null ) { }

		#region Constructor

		[ServicePortRegistration]
		public static void Register( ServicePortMessageTypeDictionary dict )
		{
			dict.Add( ServicePortAttribute.BootComplete, delegate( ServicePortAttribute attr, eServicePortOperation op, IEnumerable<byte> payLoad )
			                                             {
				                                             return new ServicePortBootCompleteMessage( attr, op, payLoad );
			                                             } );
		}

		#endregion
	}
}
