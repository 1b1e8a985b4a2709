/*
 * Reads and decodes memory self-test status for either the RAM test or the code test attribute.
 * The public constructor picks the attribute from eAttribute and sets a read operation. Replies
 * arrive through the registered factory, whose private constructor decodes the payload into
 * ram_test or code_test according to the attribute. A decoded message sets only one of RamTest and
 * CodeTest. The text forms print both, so they show just the one that is present.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using common.ServicePort.common;
using common.Utilities;

namespace common.ServicePort.Messages
{
	public class ServicePortMemTestMessage : ServicePortMessage
	{
		public enum eAttribute
		{
			RamTest,
			CodeTest
		}

		public static readonly ServicePortAttribute RamTestAttribute = ServicePortAttribute.Get( "MEMTEST_ATTRID_RAM_TEST" );
		public static readonly ServicePortAttribute CodeTestAttribute = ServicePortAttribute.Get( "MEMTEST_ATTRID_CODE_TEST" );
		private readonly ram_test _ramTest;
		private readonly code_test _codeTest;


		/// <summary>
		/// No payload is decoded here, so RamTest and CodeTest both stay null.
		/// </summary>
		public ServicePortMemTestMessage( eAttribute attribute ) : base( attribute == eAttribute.RamTest ? RamTestAttribute : CodeTestAttribute )
		{
			Operation = eServicePortOperation.Read;
		}

		public class ram_test
		{
			#region Constructors

			public ram_test( List<byte> data )
			{
				var dataOffset = 0;
				// Reads two 32-bit counters and then a 16-bit end value, 10 bytes in all, in order
				// and without byte reversal.
				ramTestCount = data.AsUint32( ref dataOffset, reverseBytes: false );
				busTestCount = data.AsUint32( ref dataOffset, reverseBytes: false );
				ram_test_end = data.AsUint16( ref dataOffset, reverseBytes: false );
			}

			#endregion

			public uint32_t ramTestCount;
			public uint32_t busTestCount;
			public uint16_t ram_test_end;

			public override string ToString()
			{
				return $"Count: {ramTestCount.Value}, BusTest: {busTestCount.Value}, RamTestEnd: {ram_test_end.Value:X}";
			}
		}

		public enum codecheck_t
			: ushort
		{
			CODECHK_DONE = 0xfe01,
			CODECHK_PART1 = 0xfd02,
			CODECHK_PART2 = 0xfc03
		}


		public class code_test
		{
			#region Constructors

			public code_test( List<byte> data )
			{
				var dataOffset = 0;
				// Reads in declared order, without byte reversal: a count, the part through
				// AsSafeEnum, the current address, the bytes still to check (printed as Remaining)
				// and the CRC.
				count = data.AsUint32( ref dataOffset, reverseBytes: false );
				part = data.AsSafeEnum<codecheck_t>( ref dataOffset, reverseBytes: false );
				current = data.AsUint32( ref dataOffset, reverseBytes: false );
				codeBytesToCheck = data.AsUint32( ref dataOffset, reverseBytes: false );
				codeChkCrc = data.AsUint32( ref dataOffset, reverseBytes: false );
			}

			#endregion

			public uint32_t count;
			public codecheck_t part;
			public farflash_pointer_t current;
			public uint32_t codeBytesToCheck;
			public uint32_t codeChkCrc;

			public override string ToString()
			{
				return $"Count: {count.Value}, Part: {part}, Current: {current.Value:X}, Remaining: {codeBytesToCheck.Value}, Crc: {codeChkCrc.Value:X}";
			}
		}


		public ram_test RamTest
		{
			get { return _ramTest; }
		}

		public code_test CodeTest
		{
			get { return _codeTest; }
		}

		private ServicePortMemTestMessage( ServicePortAttribute attribute
		                                 , eServicePortOperation operation
		                                 , IEnumerable<byte> payLoad ) : base( attribute, operation, payLoad )
		{
			// The attribute decides which structure is parsed, and the other stays null. Any
			// attribute besides the two memory tests throws NotSupportedException naming it.
			if ( Attribute == RamTestAttribute )
				_ramTest = new ram_test( Data );
			else if ( Attribute == CodeTestAttribute )
				_codeTest = new code_test( Data );
			else throw new NotSupportedException( Attribute.ToString() );
		}

		[ServicePortRegistration]
		public static void Register( ServicePortMessageTypeDictionary dict )
		{
			dict.Add( RamTestAttribute, delegate( ServicePortAttribute attr, eServicePortOperation op, IEnumerable<byte> payLoad )
			                            {
				                            return new ServicePortMemTestMessage( attr, op, payLoad );
			                            } );
			dict.Add( CodeTestAttribute, delegate( ServicePortAttribute attr, eServicePortOperation op, IEnumerable<byte> payLoad )
			                             {
				                             return new ServicePortMemTestMessage( attr, op, payLoad );
			                             } );
		}


		protected override string DataAsText
		{
			// Concatenates both results. The null one contributes nothing, so the text is the
			// present test's ToString, or empty on a request.
			get { return $"{RamTest}{CodeTest}"; }
		}

		public override string ToString()
		{
			return $"{Operation}:{Attribute}:{RamTest}{CodeTest}";
		}
	}
}
