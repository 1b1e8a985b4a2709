/*
 * Parses a contract response payload into typed fields and formats it for logs. The constructor
 * reads a request id and response code. On a non-failure code, it reads the common assigned fields
 * and then either the periodic or the non-periodic parameters, chosen by the service-type byte.
 * ReliabilityAndPublishAutoRetransmit splits one packed byte into its two flags.
 */
using System;
using System.Collections.Generic;
using common.Communication.ISA100.Nivis_API;
using common.Utilities;

namespace common.Communication.ISA100.Generic
{
    [Serializable]
    public class IsaScoResponse : IsaHeader
    {
        public byte ContractRequestId { get; set; }
        public eModemContractResponseCode ResponseCode { get; set; }
        public UInt16 ContractId { get; set; }
        public eCommunicationServiceType CommunicationServiceType { get; set; }
        public List<byte> ContractActivationTime { get; set; }
        public UInt32 AssignedContractExpirationTime { get; set; }
        public eContractPriority AssignedContractPriority { get; set; }
        public UInt16 AssignedMaxTsduSize { get; set; }
        public ReliabilityAndPublishAutoRetransmit AssignedReliabilityAndPublishAutoRetransmit { get; set; }
        public Int16 AssignedPeriod { get; set; }
        public byte AssignedPhase { get; set; }
        public UInt16 AssignedDeadline { get; set; }
        public Int16 AssignedCommittedBurst { get; set; }
        public Int16 AssignedExcessBurst { get; set; }
        public byte AssignedMaxSendWindowSize { get; set; }
        public UInt16 RetryBackoffTime { get; set; }
        public byte NegotiationGuidance { get; set; }
        public byte SupportableContractPriority { get; set; }
        public UInt16 SupportableMaxTsduSize { get; set; }
        public byte SupportableReliabilityAndPublishAutoRetransmit { get; set; }
        public UInt16 SupportablePeriod { get; set; }
        public byte SupportablePhase { get; set; }
        public UInt16 SupportableDeadline { get; set; }
        public UInt16 SupportableCommittedBurst { get; set; }
        public UInt16 SupportableExcessBurst { get; set; }
        public byte SupportableMaxSendWindowSize { get; set; }

        public override string ToString()
        {
            // Only success_with_immediate_effect gets the full text; every other code, including
            // any other success code, gets the short form.
            if (ResponseCode == eModemContractResponseCode.success_with_immediate_effect)
            {
                return String.Format("ReqID: {0}, ResponseCode:{1}, ", ContractRequestId, ResponseCode)
                   + String.Format("ContractId:{0}, SeviceType: {1},",ContractId, CommunicationServiceType)
                + String.Format(" AssignedContractExpirationTime: {0},  AssignedContractPriority: {1},  ", AssignedContractExpirationTime, AssignedContractPriority)
                + String.Format("AssignedMaxTsduSize: {0},   AssignedReliabilityAndPublishAutoRetransmit: {1},", AssignedMaxTsduSize , AssignedReliabilityAndPublishAutoRetransmit)
                + String.Format("{0}",SpecificParams);
            }
            else
            {
                return String.Format("ReqID: {0}, ResponseCode:{1},ContractId:{2}, SeviceType: {3} - Warning: Not fully parsed - Please implement",
                    ContractRequestId, ResponseCode, ContractId, CommunicationServiceType);
            }
        }

        /// <summary>
        /// It is set only when the constructor reads the type-specific fields; after an early
        /// return it stays null.
        /// </summary>
        public string SpecificParams { get; set; }

        public IsaScoResponse( List<byte> payload)
        {
            int i = 0;
            this.ContractRequestId = payload[i++];
            // The code is cast without a range check, so an unlisted byte becomes an unnamed enum
            // value.
            this.ResponseCode = (eModemContractResponseCode)payload[i++];

            // This relies on the enum ordering: every code at or above
            // failure_with_no_further_guidance counts as a failure. The remaining fields keep
            // their defaults.
            if (ResponseCode >= eModemContractResponseCode.failure_with_no_further_guidance)
                return;

            // After the 2-byte prefix, the common fields take 2 + 1 + 4 + 1 + 2 + 1 = 11 bytes,
            // and each branch below reads 5 more, so a full payload is 18 bytes. A shorter list
            // throws when indexed.
            this.ContractId = payload.AsUint16(ref i);
            this.CommunicationServiceType = (eCommunicationServiceType)payload[i++];
            this.AssignedContractExpirationTime = payload.AsUint32(ref i);
            this.AssignedContractPriority = (eContractPriority)payload[i++];
            this.AssignedMaxTsduSize = payload.AsUint16(ref i);
            this.AssignedReliabilityAndPublishAutoRetransmit = new ReliabilityAndPublishAutoRetransmit(payload[i++]);                      
            
            // The service type decides which three fields follow; every non-periodic type reads
            // the burst layout.
            if (CommunicationServiceType == eCommunicationServiceType.Periodic)
            {
                this.AssignedPeriod = payload.AsInt16(ref i);
                this.AssignedPhase = payload[i++];
                this.AssignedDeadline = payload.AsUint16(ref i);
                SpecificParams = string.Format("AssignedPeriod: {0}, AssignedPhase: {1}, AssignedDeadline: {2}",
                    AssignedPeriod, AssignedPhase, AssignedDeadline);
            
            } else
            {
                this.AssignedCommittedBurst = payload.AsInt16(ref i);
                this.AssignedExcessBurst = payload.AsInt16(ref i);
                this.AssignedMaxSendWindowSize = payload[i++];
                SpecificParams = string.Format("AssignedCommittedBurst: {0}, AssignedExcessBurst: {1}, AssignedMaxSendWindowSize: {2}",
                  AssignedCommittedBurst, AssignedExcessBurst, AssignedMaxSendWindowSize);
            }

        }
    }

    public class ReliabilityAndPublishAutoRetransmit
    {
        public Retransmit PublishAutoRetransmit { get; }
        public Reliability Reliability { get; }

        /// <summary>
        /// Bit 7 is kept in place, so the retransmit value is 0x80 or 0. Bits 1–6 become the
        /// reliability value, and bit 0 is dropped. For example, 0x85 gives a retransmit value of
        /// 0x80 and a reliability of (0x05 &gt;&gt; 1) = 2.
        /// </summary>
        public ReliabilityAndPublishAutoRetransmit( byte b)
        {
            this.PublishAutoRetransmit = (Retransmit)(b & 0x80);
            this.Reliability = (Reliability)((b&0x7f) >> 1);
        }

        public override string ToString()
        {
            return String.Format("{0} {1}", PublishAutoRetransmit, Reliability);
        }
    }
}
