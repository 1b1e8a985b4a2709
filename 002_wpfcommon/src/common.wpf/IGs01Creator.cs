namespace common.wpf
{
    /// <summary>
    /// Gives the one GS01 of a COM port, so that every view of the same port works with the same device object.
    /// </summary>
    public interface IGs01Creator
    {
        /// <summary>
        /// Omitting the port passes null, and the implementation decides which port that means.
        /// </summary>
        GS01Base GetOrCreate(string comPort = null);
    }
}
