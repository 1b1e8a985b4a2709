/// <summary>
/// Three reliability levels, Low through High, valued 0 to 2.
/// </summary>
public enum Reliability
{
    Low,
    Medium,
    High
}
