/*
 * Parses a client/server response from raw bytes into a status, timestamps and read, execute or
 * write response data, and exposes flags for two tolerated failure statuses. The constructor reads
 * the status byte right after the header. Only on success does it read the two time fields and
 * choose the response data class by peeking at the next byte. For other statuses it either leaves
 * the response data null or throws ClientServerResponseExceptionNivis, so a parsed object exists
 * only for success or the two tolerated failures.
 */
namespace common.Communication.GSAP.PacketFormats.Nivis
{
    using System;
    using System.Collections.Generic;
    using Common;
    using ISA100.Generic;
    using Utilities;

    /// <summary>
    ///     Client server confirmation packet.
    /// </summary>
    public class GClientServerConfirmNivis : GsapMessageNivis, IGClientServerReadOrExecuteResponse
    {
        /// <inheritdoc />
        public override eGsap.ServiceType ServiceType => eGsap.ServiceType.ClientServerResponse;

        /// <inheritdoc />
        public override uint DataSize { get; set; }

        /// <inheritdoc />
        public byte Status { get; set; }

        /// <inheritdoc />
        public uint TxSeconds { get; set; }

        /// <inheritdoc />
        public uint TxuSeconds { get; set; }

        /// <inheritdoc />
        public IGsResponseData GsResponseData { get; set; }

        /// <inheritdoc />
        public List<byte> RawData => ReadResponse?.Data;

        /// <inheritdoc />
        public bool DeviceNotAccessibleCacheBypassed => Status == (byte)CsStatus.FailureUnbuffered;

        /// <inheritdoc />
        public bool LeaseIsNotValid => Status == (byte)CsStatus.FailureLeaseExpired;

        /// <inheritdoc />
        public IGsResponseDataExecuteOrRead ReadResponse => GsResponseData as IGsResponseDataExecuteOrRead;

        /// <inheritdoc />
        public override string ToString()
        {
            return $"TransId:{TransactionId}, ServiceType: {ServiceType}, Status: {(CsStatus)Status} " +
                $"GsResponseData: {GsResponseData}";
        }

        /// <inheritdoc />
        public GClientServerConfirmNivis(List<byte> bytes)
            : base(bytes)
        {
            // The status byte sits at HeaderSize, offset 18, right after the common header; pos
            // then advances through the body.
            int pos = HeaderSize;
            Status = bytes[pos++];
            var status = (CsStatus)Status;

            switch (status)
            {
                case CsStatus.Success:
                    TxSeconds = bytes.AsUint32(ref pos, true);
                    TxuSeconds = bytes.AsUint32(ref pos, true);
                    // Reads the request type without advancing pos, so the chosen response data
                    // constructor starts at this same byte.
                    var requestType = (CsRequestType)bytes[pos];
                    switch (requestType)
                    {
                        case CsRequestType.Read:
                        case CsRequestType.Execute:
                            // Read and execute responses share one layout, and parsing continues
                            // from pos.
                            GsResponseData = new GsResponseDataExecuteOrRead(bytes, ref pos);
                            break;

                        case CsRequestType.Write:
                            GsResponseData = new GsResponseDataWrite(bytes, ref pos);
                            break;

                        // An unknown request type stops parsing, and the exception text carries
                        // the whole message in hex.
                        default:
                            throw new ArgumentOutOfRangeException(
                                $"Don't know how to handle requestType={requestType} in message {bytes.AsHexString()}");
                    }
                    ((GsResponseDataBase)GsResponseData).TxSeconds = TxSeconds;
                    break;

                // No body is parsed for these two statuses, so GsResponseData, ReadResponse and
                // RawData stay null. DeviceNotAccessibleCacheBypassed or LeaseIsNotValid tells
                // which of the two arrived.
                case CsStatus.FailureUnbuffered:
                case CsStatus.FailureLeaseExpired:
                    Log.LogDebug($"Received GClientServerConfirmNivis with status {status}. Will not throw exception.");
                    break;

                // Any other status is logged and thrown, so no object is returned for it.
                default:
                    Log.LogDebug($"Received GClientServerConfirmNivis with status: {status} ");
                    throw new ClientServerResponseExceptionNivis(status);
            }
        }

        /// <summary>
        /// Leaves every property at its default and GsResponseData null.
        /// </summary>
        public GClientServerConfirmNivis()
        {
        }
    }

    /// <summary>
    /// Exception if a client server reponse error was received.
    /// </summary>
    public class ClientServerResponseExceptionNivis : ClientServerResponseException
    {
        /// <summary>
        /// The status is kept in Status and also formatted into the exception message.
        /// </summary>
        public ClientServerResponseExceptionNivis(CsStatus status)
            : base($"C/S response with status {status}")
        {
            Status = status;
        }

        public CsStatus Status { get; }
    }
}
