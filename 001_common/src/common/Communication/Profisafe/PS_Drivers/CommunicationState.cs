namespace common.Communication.Profisafe.PS_Drivers
{
    /// <summary>
    /// The state of a PROFIsafe connection, as flags of <see cref="eCommunicationState"/> read and set one by one.
    /// </summary>
    public class CommunicationState
    {
        public eCommunicationState State { get; set; }

        public bool CSLeaseOK { get => Get(eCommunicationState.CSLeaseOK); set => Set(eCommunicationState.CSLeaseOK, value); }
        public bool PROFIsafeOK { get => Get(eCommunicationState.PROFIsafeOK); set => Set(eCommunicationState.PROFIsafeOK, value); }

        private bool Get(eCommunicationState flag) => (State & flag) == flag;

        private void Set(eCommunicationState flag, bool value) => State = value ? State | flag : State & ~flag;

        public override string ToString() => State.ToString();
    }
}
