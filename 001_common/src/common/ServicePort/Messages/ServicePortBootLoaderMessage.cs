/*
 * Models the bootloader-ready message. Frames received for BootLoaderReady are built through
 * Register's factory, which supplies no bootloader, so BootLoader is null on decoded messages. The
 * second constructor creates a publish message with no payload that carries an IBootloader
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using common.Bootloader;
using common.Utilities;

namespace common.ServicePort.Messages
{
	public class ServicePortBootLoaderMessage : ServicePortMessage
	{
		public ServicePortBootLoaderMessage( ServicePortAttribute attribute
		                                   , eServicePortOperation operation
		                                   , IEnumerable<byte> payLoad ) : base( attribute, operation, payLoad )
		{
			// Any attribute other than BootLoaderReady throws NotSupportedException. This applies
			// to the factory path and to the chained constructor alike.
			if ( Attribute != ServicePortAttribute.BootLoaderReady ) throw new NotSupportedException( "Created ServicePortBootLoaderMessage for {0}".SafeStringFormat( Attribute ) );
		}

		public ServicePortBootLoaderMessage( IBootloader bootLoader ) : this( ServicePortAttribute.BootLoaderReady, eServicePortOperation.Publish, null )
		{
			BootLoader = bootLoader;
		}

		public IBootloader BootLoader { get; }

		#region Constructor

		[ServicePortRegistration]
		public static void Register( ServicePortMessageTypeDictionary dict )
		{
			dict.Add( ServicePortAttribute.BootLoaderReady, delegate( ServicePortAttribute attr, eServicePortOperation op, IEnumerable<byte> payLoad )
			                                                {
				                                                return new ServicePortBootLoaderMessage( attr, op, payLoad );
			                                                } );
		}

		#endregion
	}
}
