using System;
using System.Collections.Generic;
using System.Linq;
using common.Utilities;

namespace common.Communication.ISA100.Nivis_API
{
    /// <summary>
    /// A message of the Nivis radio modem API, as exchanged between the device and its radio modem: message class
    /// (low three bits of the first octet), message type, packet id, data size, data.
    /// </summary>
    public class NivisMessage
    {
        /// <summary>
        /// The header is four octets: class, type, packet id and data size.
        /// </summary>
        public const int HeaderSize = 4;

        public NivisMessage(List<byte> bytes)
        {
            if (bytes == null || bytes.Count < HeaderSize)
            {
                throw new ArgumentException($"A Nivis API message has at least {HeaderSize} bytes: {bytes?.AsHexString()}");
            }
            // Only the low three bits carry the class; the upper five bits of the first octet are
            // ignored.
            MessageClass = (MessageClass)(bytes[0] & 0x07);
            MessageType = bytes[1];
            PacketId = bytes[2];
            // The data size octet limits Data to 255 bytes. Extra bytes are dropped, and a short
            // message yields less data without an error.
            Data = bytes.Skip(HeaderSize).Take(bytes[3]).ToList();
        }

        public MessageClass MessageClass { get; }
        public byte MessageType { get; }
        public byte PacketId { get; }
        public List<byte> Data { get; }

        /// <summary>
        /// The message type named by the enumeration of its class.
        /// </summary>
        public string MessageTypeName
        {
            get
            {
                // For a value its enumeration does not name, the enum's ToString gives the number.
                switch (MessageClass)
                {
                    case MessageClass.Stack:
                        return ((StackSpecific)MessageType).ToString();
                    case MessageClass.Api:
                        return ((ApiCommands)MessageType).ToString();
                    case MessageClass.Ack:
                        return ((AckMessageTypes)MessageType).ToString();
                    case MessageClass.Nack:
                        return ((NACKMessageTypes)MessageType).ToString();
                    default:
                        return MessageType.ToString();
                }
            }
        }

        public override string ToString()
        {
            return $"{MessageClass} {MessageTypeName} (packet {PacketId}): {Data.AsHexString()}";
        }
    }

    /// <summary>
    /// This only wraps the constructor, so it throws the same ArgumentException on short input.
    /// </summary>
    public static class NivisMessageFactory
    {
        public static NivisMessage Create(List<byte> bytes)
        {
            return new NivisMessage(bytes);
        }
    }
}
