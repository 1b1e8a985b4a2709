/*
 * Two small relays built around a one-byte counter. SimpleProtocolTranslator puts a wrapping
 * counter in front of each changed downgoing payload and can inject a skipped counter or an
 * earlier frame. It strips the counter from upgoing frames and keeps a new payload only if its
 * counter has not fallen behind. SimpleProfisafeUnit keeps the last accepted input, and each Tick
 * returns a packet from ProfisafeMessage.CreatePacket, advancing its counter and monitoring number
 * only when input was accepted.
 */
using System.Collections.Generic;
using System.Linq;
using common.Communication.Profisafe.DataFormat;
using common.Communication.Profisafe.Message;
using common.Utilities;


namespace common.Communication.Conseptuals
{
    public class SimpleProtocolTranslator
    {
        public List<byte> DowngoingPs { private set; get; }
        public List<byte> DowngoingIsa { private set; get; }
        public List<byte> UpgoingPs { private set; get; }
        public List<byte> UpgoingIsa { private set; get; }
        private Logger _log = new Logger("SimplePT"){LogLevel = eLogLevel.Debug};
        private List<byte> _downgoingIsaOld;
        private byte isaCounterDown;
        private bool sendOld;
        private int ExtIsaCounterUp;

        public SimpleProtocolTranslator()
        {
            DowngoingPs = new List<byte>();
            DowngoingIsa = new List<byte>();
            UpgoingPs = new List<byte>();
            UpgoingIsa = new List<byte>();
        }

        public void UpdateDownGoing(List<byte> msg, FaultInsertion fault = FaultInsertion.Normal)
        {
            // A fresh copy, so later changes to the caller's list do not reach DowngoingPs.
            DowngoingPs = msg.ToArray().ToList();

            bool isNew = msg.Count == 0 || DowngoingIsa.Count == 0;
            List<byte> finalCompare = DowngoingIsa.Skip(1).Take(DowngoingIsa.Count - 1).ToList();
            // finalCompare is the current frame without its counter byte. Example: frame [5,AA,BB]
            // with msg [AA,BB] keeps counter 5, while msg [AA,BC] rebuilds the frame as [6,AA,BC];
            // the counter wraps from 255 to 0. An empty msg, or the first call, always rebuilds.
            if (isNew | msg.AsHexString("{1}", "") != finalCompare.AsHexString("{1}", ""))
            {
                _downgoingIsaOld = DowngoingIsa.ToArray().ToList();
                DowngoingIsa.Clear();
                DowngoingIsa.Add(++isaCounterDown);
                DowngoingIsa.AddRange(DowngoingPs.ToArray().ToList());
            }

            switch (fault)
            {
                default:
                    break;
                case FaultInsertion.LostPacket:
                    // Bumps the counter a second time in place, so the receiver sees one value
                    // skipped.
                    DowngoingIsa[0] = ++isaCounterDown;
                    break;
                case FaultInsertion.InterchangedPacketIsa:
                    // On every second call in this case, the frame saved before the last rebuild
                    // is sent instead.
                    if (sendOld)
                    {
                        DowngoingIsa = _downgoingIsaOld.ToArray().ToList();
                    }
                    sendOld = !sendOld;
                    break;
            }
        }

        public void UpdateUpGoing(List<byte> msg)
        {
            UpgoingIsa = msg.ToArray().ToList();

            bool isNew = msg.Count == 0 || UpgoingPs.Count == 0;
            var extIsaCounter = msg.FirstOrDefault();
            List<byte> finalCompare = msg.Skip(1).Take(msg.Count - 1).ToList();
            // The first byte is the sender's counter, 0 for an empty msg. A changed payload is
            // kept only if that counter is at least ExtIsaCounterUp, which is stored as counter+1
            // truncated to a byte, so after 255 any counter passes.
            if (isNew | (finalCompare.AsHexString("{1}", "") != UpgoingPs.AsHexString("{1}", "") & extIsaCounter >= ExtIsaCounterUp))
            {
                UpgoingPs = finalCompare;
                ExtIsaCounterUp = (byte)(extIsaCounter + 1);
            }
        }
    }

    public class SimpleProfisafeUnit
    {
        private FPar FPar;
        Logger logger;
        private byte lastReceivedIdx;
        private bool _isController;
        public byte i { get; private set; }
        public List<byte> InMsg { get; private set; }
        public List<byte> OutMsg { get; private set; }
        private Communication.Profisafe.Auxiliary.MonitoringNumber vnr = new Communication.Profisafe.Auxiliary.MonitoringNumber();

        public SimpleProfisafeUnit(ushort address, bool isController)
        {
            FPar = new FPar(address);
            logger = new Logger($"{address.ToString("X")}");
            _isController = isController;
            InMsg = new List<byte>();
            OutMsg = new List<byte>();
        }

        /// <summary>
        /// A non-controller takes the peer's index from the first byte and strips it; a controller
        /// sets the index to last+1, so only a payload change decides. Example: with last index 3,
        /// a changed payload with index 4 is accepted and 4 is stored, while index 3 is rejected.
        /// </summary>
        public List<byte> Tick(List<byte> msg)
        {
            bool newPacket = false;

            bool isNew = msg.Count == 0 || InMsg.Count == 0;
            byte receivedIdx = 0;
            List<byte> finalCompare = msg.ToArray().ToList();
            var tempLast = (byte)(lastReceivedIdx + 1);
            if (!_isController) //we're profinet
            {
                receivedIdx = msg.FirstOrDefault();
                finalCompare = finalCompare.Skip(1).ToList();
            }
            else
            {
                receivedIdx = tempLast;
            }
            if (isNew || (finalCompare.AsHexString("{1}", "") != InMsg.AsHexString("{1}", "") & tempLast <= receivedIdx))
            {
                InMsg = finalCompare;
                lastReceivedIdx = receivedIdx;
                newPacket = true;
            }

            return Process(newPacket);
        }

        /// <summary>
        /// OutMsg is cleared and refilled, so each call returns the same list instance. When update
        /// is true, the monitoring number and i advance; a non-controller puts the last accepted
        /// index in front.
        /// </summary>
        public List<byte> Process(bool update)
        {
            OutMsg.Clear();

            if (update)
            {
                vnr.Next();
                i++;
            }

            if (!_isController)
            {
                OutMsg.Add(lastReceivedIdx);

            }
            OutMsg.AddRange(ProfisafeMessage.CreatePacket(
                FPar,
                i,
                vnr,
                new byte[0]).ToList()
            );
            return OutMsg;
        }
    }
}
