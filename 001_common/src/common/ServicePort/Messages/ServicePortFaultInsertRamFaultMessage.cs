/*
 * Builds a RAM fault-insertion write request. Its payload is laid out as write count, time between
 * writes, target address, a one-byte length and then the bytes to write.
 */
using System.Collections.Generic;
using System.Linq;
using common.Utilities;

namespace common.ServicePort.Messages
{
	public class ServicePortFaultInsertRamFaultMessage : ServicePortMessage
	{
		public ServicePortFaultInsertRamFaultMessage( ushort addrToWrite, IEnumerable<byte> bytesToWrite, ushort writeCount = 0, ushort timeBetweenWrites = 10 ) : base( ServicePortAttribute.Get( "SW_FAULT_ATTRIBUTE_RAM" ), eServicePortOperation.Write, null )
		{
			Data.AddRange( writeCount.AsBytes() );
			Data.AddRange( timeBetweenWrites.AsBytes() );
			Data.AddRange( addrToWrite.AsBytes() );
			var bytes = ( bytesToWrite as byte[] ) ?? bytesToWrite.ToArray();
			// The length is stored in a single byte, so 256 bytes would be recorded as 0.
			Data.Add( (byte)bytes.Count() );
			Data.AddRange( bytes );
		}
	}
}
