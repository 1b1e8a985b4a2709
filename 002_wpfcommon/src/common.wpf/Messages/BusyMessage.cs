namespace common.wpf.Messages
{
    /// <summary>
    /// Tells the view that work is running (with what it is doing) or has ended.
    /// </summary>
    public class BusyMessage
    {
        public BusyMessage(string message)
        {
            IsBusy = true;
            Message = message;
        }

        public BusyMessage(bool isBusy)
        {
            IsBusy = isBusy;
        }

        public bool IsBusy { get; }

        public string Message { get; }
    }
}
