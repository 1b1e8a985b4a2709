/*
 * ZalleNoDataFormat is the base of the decoded data items here. It declares a Length and AsBytes,
 * provides a length check for parsing constructors, and offers a factory that picks the parser
 * from the object id and, for Custom objects, from the attribute. Parsers take the buffer and a
 * ref index; the Pv and WciDiagStatus parsers advance that index, so Create can be called again at
 * the next field. ZalleNoDataFormatCollection holds the items decoded from one publish message
 * together with its version and sequence number. Callers can fetch a single item by type or by
 * object id and attribute, or render the set as a CSV row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using common.Communication.DataFormat.PV;
using common.Communication.GSAP.PacketFormats.Common;
using common.Communication.ISA100.Generic;
using common.Communication.ProtocolTranslator.PacketFormats;
using common.Utilities;

namespace common.Communication.DataFormat
{
    public abstract class ZalleNoDataFormat : IZalleNoDataFormat
    {
        public abstract int Length { get; }
        public abstract List<byte> AsBytes();

        public static ZalleNoDataFormat Create(List<byte> data, ref int index, IObjectAttributeIndexAndSize objAttr, ZalleNoDataFormatCollection parent = null)
        {
            // An empty list is rejected with the same ArgumentNullException as null.
            if (data == null || data.Count == 0)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (objAttr.Obj == eIsaZalleNoObjectIds.Null)
            {
                throw new ArgumentNullException(nameof(objAttr.Obj));
            }

            ZalleNoDataFormat res = null;

            // Custom objects dispatch on the attribute: PsRequest decodes as PvGeneric, both
            // response attributes as PtPublishPacketResponse, and Extended as TimingPacket, which
            // also receives the parent collection. An unknown attribute throws
            // ArgumentOutOfRangeException; an unknown object id throws a plain Exception.
            switch (objAttr.Obj)
            {
                case eIsaZalleNoObjectIds.UAPMO:
                    res = new WciDiagStatus(data, ref index);
                    break;

                case eIsaZalleNoObjectIds.PvMethane:
                    res = new PvMethane(data, ref index);
                    break;

                case eIsaZalleNoObjectIds.PvPropane:
                    res = new PvPropane(data, ref index);
                    break;

                case eIsaZalleNoObjectIds.PvGasPpm:
                    res = new PvGasPpm(data, ref index);
                    break;

                case eIsaZalleNoObjectIds.PvTemperature:
                    res = new PvTemp(data, ref index);
                    break;

                case eIsaZalleNoObjectIds.PvGeneric:
                    res = new PvGeneric(data, ref index);
                    break;

                case eIsaZalleNoObjectIds.Custom:
                    switch ((eCustomAttr)objAttr.Attr)
                    {
                        case eCustomAttr.PsRequest:
                            res = new PvGeneric(data, ref index);
                            break;

                        case eCustomAttr.PsResponseInteger:
                            res = new PtPublishPacketResponse(data, ref index);
                            break;

                        case eCustomAttr.PsResponseFloat:
                            res = new PtPublishPacketResponse(data, ref index);
                            break;

                        case eCustomAttr.Extended:
                            res = new TimingPacket(data, ref index, parent);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;

                default:
                    throw new Exception($"Obj/Attr/Ind/Size not supported: {objAttr}");
            }
            return res;
        }

        /// <summary>
        /// Length is the derived type's override, so the check fits whichever item calls it. At
        /// least index + Length bytes are required; for example, Length 4 at index 3 needs 7 bytes.
        /// The method either throws or returns true, never false.
        /// </summary>
        protected bool CheckParameters(IEnumerable<byte> dataCollection, int index)
        {
            if (dataCollection == null)
            {
                throw new ArgumentNullException(nameof(dataCollection));
            }

            // A byte array is used as is; any other sequence is copied once so it can be counted.
            var dataArray = dataCollection as byte[] ?? dataCollection.ToArray();
            if (dataArray.Length < Length + index)
            {
                throw new Exception($"Data length is too short." +
                                    $"Data.Count ={dataArray.Length}, expected {Length}, starting at index {index})");
            }
            return true;
        }
    }
}

namespace common.Communication.DataFormat
{
    /// <summary>
    /// A list of decoded items plus the header values of their publish message; the lookups below
    /// return null when a type appears more than once.
    /// </summary>
    public class ZalleNoDataFormatCollection : List<ZalleNoDataFormat>
    {
        public byte PublishingContent { get; }
        public byte SequenceNumber { get; }
        /// <summary>
        /// It is the timestamp the publish message arrived in, translated to UTC
        /// </summary>
        public DateTime ModemTimestamp { get; set; }
        
        public ZalleNoDataFormatCollection(byte publishingContentVersion,byte sequenceNumber)
        {
            PublishingContent = publishingContentVersion;
            SequenceNumber = sequenceNumber;
        }

        public override string ToString()
        {
            return $"ModemTimestamp:{ModemTimestamp.ToLogFormat()}, Version {PublishingContent} cnt: {SequenceNumber} - {string.Join(" | ", this)}";
        }

        /// <summary>
        /// Builds one row in the column order of CsvStringHeader; each absent item leaves its
        /// fields empty.
        /// </summary>
        public string ToCsvString()
        {
            var methPpm = "";
            var methStatus = "";

            if (TypeExists(typeof(PvMethane)))
            {
                SetPvWithStatus(eIsaZalleNoObjectIds.PvMethane, ref methPpm, ref methStatus);
            }

            var propaneVol = "";
            var propaneStatus = "";

            if (TypeExists(typeof(PvPropane)))
            {
                SetPvWithStatus(eIsaZalleNoObjectIds.PvPropane, ref propaneVol, ref propaneStatus);
            }
            var diagRaw = "";
            var diagStr = "";
            if (TypeExists(typeof(WciDiagStatus)))
            {
                var diagStatus = PickSpecificType(eIsaZalleNoObjectIds.UAPMO, (ushort)eUapmoAttr.DiagStatus);
                if (diagStatus != null)
                {
                    // The enum's ToString joins flag names with commas, so they are replaced with
                    // | to keep the column count fixed.
                    diagStr = ((WciDiagStatus) diagStatus).Diag.ToString().Replace(",", "|");
                    diagRaw = ((WciDiagStatus) diagStatus).RawAsText;
                }
            }

            var genVal = "";
            var genVal2Status = "";

            if (TypeExists(typeof(PvGeneric)))
            {
                SetPvWithStatus(eIsaZalleNoObjectIds.PvGeneric, ref genVal, ref genVal2Status);
            }

            // TypeExists compares exact runtime types, so only an item whose type is PtPacketBase
            // itself matches. When one does, the status column is overwritten with the full
            // ToString of the single PvGeneric picked for PsRequest.
            if (TypeExists(typeof(PtPacketBase)))
            {
                genVal2Status = PickSpecificType(eIsaZalleNoObjectIds.Custom, (ushort) eCustomAttr.PsRequest).ToString();
            }

            return $"{ModemTimestamp.ToLogFormat()},{PublishingContent},{SequenceNumber},{methStatus},{methPpm},{propaneStatus},{propaneVol},{genVal2Status},{genVal},{diagStr},{diagRaw}";
        }

        /// <summary>
        /// Writes value and status only when a single item of that object is found. The value uses
        /// one decimal and the invariant culture, so a decimal comma never splits the CSV column.
        /// </summary>
        private void SetPvWithStatus(eIsaZalleNoObjectIds oid, ref string value, ref string status)
        {
            var tmp = PickSpecificType(oid, (ushort)eAnalogInputAttr.Value);
            if (tmp != null)
            {
                value = ((Pv)tmp).Value.ToString("f1", CultureInfo.InvariantCulture);
                status = ((Pv)tmp).Status.ToString();
            }
        }

        public static string CsvStringHeader()
        {
            return "ModemTimestamp,PublishingContent,SequenceNumber,PvMethaneStatus,PvMethane,PvPropaneStatus,PvPropane,customObjectStatus,customObject,Diagstatus,DiagRaw";
        }


        /// <summary>
        /// Single throws InvalidOperationException both when nothing matches and when several items
        /// match, so both cases return null.
        /// </summary>
        public T PickSpecificType<T>() where T : ZalleNoDataFormat
        {
            try
            {
                return this.OfType<T>().Single();
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Matches the exact runtime type; subclasses do not count.
        /// </summary>
        public bool TypeExists(Type gsType)
        {
            return Exists(t => t.GetType() == gsType);
        }

        /// <summary>
        /// Looks up the collection's item of the same runtime type as the given sample. Only
        /// PvGeneric, PvMethane, PvPropane, PvTemp, WciDiagStatus and TimingPacket are handled; any
        /// other type throws CommunicationException. A type present zero or several times yields
        /// null.
        /// </summary>
        public IZalleNoDataFormat PickSpecificType(IZalleNoDataFormat data)
        {
            var type = data.GetType();

            if (type == typeof(PvGeneric))
            {
                return PickSpecificType<PvGeneric>();
            }
            if (type == typeof(PvMethane))
            {
                return PickSpecificType<PvMethane>();
            }
            if (type == typeof(PvPropane))
            {
                return PickSpecificType<PvPropane>();
            }
            if (type == typeof(PvTemp))
            {
                return PickSpecificType<PvTemp>();
            }
            if (type == typeof(WciDiagStatus))
            {
                return PickSpecificType<WciDiagStatus>();
            }
            if (type == typeof(TimingPacket))
            {
                return PickSpecificType<TimingPacket>();
            }
            throw new CommunicationException($"Decoded packet does not include the expected data type:  {data}");
        }

        /// <summary>
        /// Maps an object id to the item type stored for it, reading attr only for Custom:
        /// PsRequest gives the PvGeneric item, PsResponseFloat the PtPacketBase item, and any other
        /// attribute throws AttributeNotFoundException. UAPMO returns the WciDiagStatus whatever
        /// attr is, and unknown ids throw ObjectIdNotFoundException.
        /// </summary>
        public ZalleNoDataFormat PickSpecificType(eIsaZalleNoObjectIds dataType, ushort attr)
        {
            switch (dataType)
            {
                case eIsaZalleNoObjectIds.UAPMO:
                    return PickSpecificType<WciDiagStatus>();

                case eIsaZalleNoObjectIds.Custom:
                    switch ((eCustomAttr)attr)
                    {
                        case eCustomAttr.PsRequest:
                            return PickSpecificType<PvGeneric>();

                        case eCustomAttr.PsResponseFloat:
                            return PickSpecificType<PtPacketBase>();

                        default:
                            throw new AttributeNotFoundException(attr);
                    }
                    
                case eIsaZalleNoObjectIds.PvMethane:
                    return PickSpecificType<PvMethane>();

                case eIsaZalleNoObjectIds.PvPropane:
                    return PickSpecificType<PvPropane>();

                case eIsaZalleNoObjectIds.PvTemperature:
                    return PickSpecificType<PvTemp>();

                case eIsaZalleNoObjectIds.PvGeneric:
                    return PickSpecificType<PvGeneric>();

                case eIsaZalleNoObjectIds.TimingPacket:
                    return PickSpecificType<TimingPacket>();

                default:
                    throw new ObjectIdNotFoundException(dataType);
            }
        }
    }
}
