/// <summary>
/// Byte-backed retransmission choice: Retransmit is 0, NoRetransmit is 1.
/// </summary>
public enum Retransmit : byte
{
    Retransmit,
    NoRetransmit
}
