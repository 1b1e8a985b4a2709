namespace common.Communication.Profisafe.Auxiliary 
{
    /// <summary>
    /// Used in the Black channel. Which is a send and reciever for Profisave messages
    /// </summary>
    public class MonitoringNumber
    {
        /// <summary>
        /// The counter starts 15 below the 24-bit maximum 0xFFFFFF, so the 16th Next wraps it.
        /// </summary>
        private const uint InitialCounter = 0x00FFFFF0; //16777200 = 0xFFFFF0 - see section 7.4.3.10 in PNO spec
        private uint _counter = InitialCounter;
        public uint OldCounter { get; private set; } = InitialCounter;

        public MonitoringNumber(uint mnr)
        {
            // Setting the counter twice also leaves OldCounter equal to mnr.
            Counter = mnr;
            Counter = mnr;
        }

        public bool IsUpdated { get; private set; }
        public MonitoringNumber() { }


        /// <summary>
        /// Reading the counter clears IsUpdated. Next reads the counter and then sets it, so
        /// IsUpdated ends up true.
        /// </summary>
        public uint Counter
        {
            get
            {
                IsUpdated = false;
                return _counter;
            }
            private set
            {
                IsUpdated = true;
                OldCounter = _counter;
                // Any value above 0xFFFFFF wraps to 1, so wrapping never yields 0; only Reset sets
                // the counter to 0.
                _counter = value > 0x00FFFFFF ? 1 : value;
            }
        }
        public void Next()
        {
            Counter++;
        }

        public void Reset()
        {
            Counter = 0;
        }
    }
}
