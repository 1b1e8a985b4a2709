/*
 * Holds a 15-byte F-parameter block: one IPar configuration byte followed by an fparam_t
 * structure. The typed properties read and write through an fparam_t that is parsed lazily from
 * the bytes after the first. Every change the structure reports rewrites the payload as the first
 * byte plus the structure's serialized bytes, keeping Data in step with the edited fields. Clone
 * copies the current bytes into a new instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using common.ServicePort.communication;
using common.Utilities;

using eConfig = common.Communication.Profisafe.DataFormat.IPar.eConfig;

namespace common.ServicePort.Messages
{
	public class ServicePortCommFParMsg : ServicePortMessage
	{
		private static readonly ServicePortAttribute MyAttribute = ServicePortAttribute.Get( "ATTRID_COMM_FPARAM" );

		private fparam_t _fparam;

		private const int FparTotalLength = 15;

		public ServicePortCommFParMsg() : this( MyAttribute, eServicePortOperation.Unkown, new byte[FparTotalLength] ) { }

		public ServicePortCommFParMsg( IEnumerable<byte> payLoad ) : this()
		{
			// Any payload whose length differs from the 15 bytes set by the parameterless
			// constructor is rejected before the contents are replaced.
			var fparBytes = payLoad as IList<byte> ?? payLoad.ToList();
			if ( fparBytes.Count() != Data.Count )
				throw new ArgumentException( "payLoad must be {0} bytes. Was {1}".SafeStringFormat( Data.Count, fparBytes.Count() ) );

			Data.Clear();
			Data.AddRange( fparBytes );
		}

		public ServicePortCommFParMsg Clone()
		{
			return new ServicePortCommFParMsg( Data );
		}

		private ServicePortCommFParMsg( ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> payLoad )
			: base( attribute, operation, payLoad ) { }

		public byte IPar0
		{
			get { return Data[0]; }
			set { Data[0] = value; }
		}

		public byte Flag1
		{
			get { return FParam.Flag1; }
			set { FParam.Flag1 = value; }
		}

		public byte Flag2
		{
			get { return FParam.Flag2; }
			set { FParam.Flag2 = value; }
		}

		public ushort Source
		{
			get { return FParam.Source; }
			set { FParam.Source = value; }
		}

		public ushort Destination
		{
			get { return FParam.Destination; }
			set { FParam.Destination = value; }
		}

		public ushort WDtimeout
		{
			get { return FParam.WdTime; }
			set { FParam.WdTime = value; }
		}

		public uint IParCrc
		{
			get { return FParam.Iparcrc; }
			set { FParam.Iparcrc = value; }
		}

		public ushort FCrc
		{
			get { return FParam.Fcrc; }
			set { FParam.Fcrc = value; }
		}

		public fparam_t FParam
		{
			get {
				if ( _fparam == null )
				{
					var dataOffset = 1;
					// Parsing starts at offset 1 because byte 0 is the IPar value. The structure
					// is built from a copy of the bytes, so direct edits to Data after this point,
					// other than through IPar0, do not reach it.
					_fparam = new fparam_t( Data.ToArray(), ref dataOffset );
					_fparam.PropertyChanged += FParamOnPropertyChanged;
				}

				return _fparam;
			}
		}

		private void FParamOnPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// IPar0 is saved first because Clear discards Data[0]. The payload is then rebuilt as
			// that byte followed by the structure's bytes.
			var iPar0 = IPar0;
			Data.Clear();
			Data.Add( iPar0 );
			Data.AddRange( _fparam.AsBytes );
		}

		public eConfig GasConfiguration
		{
			get { return (eConfig)IPar0; }
			set { IPar0 = (byte)value; }
		}

		#region Constructor

		[ServicePortRegistration]
		public static void Register( ServicePortMessageTypeDictionary knownMessages )
		{
			knownMessages.Add( MyAttribute, delegate( ServicePortAttribute attr, eServicePortOperation op, IEnumerable<byte> payLoad )
			                                {
				                                return new ServicePortCommFParMsg( attr, op, payLoad );
			                                } );
		}

		#endregion
	}
}
