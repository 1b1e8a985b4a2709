namespace common.wpf.Messages
{
    /// <summary>
    /// Tells the view models that work with one GS01 that another GS01 (another COM port) has been chosen.
    /// </summary>
    public class GS01ChangedMessage
    {
        public GS01ChangedMessage(GS01Base gs01)
        {
            GS01 = gs01;
        }

        public GS01Base GS01 { get; }
    }
}
