/*
 * Holds the lines under a lock on the list, so AddText, Clear and MaxLineCount can run from worker
 * threads while Text joins them. The change events are raised after the lock is released.
 */
using System;
using System.Collections.Generic;

namespace common.wpf.ViewModels
{
    /// <summary>
    /// A growing text shown line by line (a log): lines are added from any thread, and only the last
    /// <see cref="MaxLineCount"/> lines are kept when it is set.
    /// </summary>
    public class LargeTextViewerViewModel : ViewModelBase
    {
        private readonly LinkedList<string> _lines = new LinkedList<string>();
        private int? _maxLineCount;

        public string Text
        {
            get
            {
                lock (_lines)
                    return string.Join(Environment.NewLine, _lines);
            }
        }

        public int? MaxLineCount
        {
            get { return _maxLineCount; }
            set
            {
                lock (_lines)
                {
                    _maxLineCount = value;
                    Trim();
                }
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(Text));
            }
        }

        public void AddText(string text)
        {
            lock (_lines)
            {
                // Splits on CRLF or LF. A text ending in a newline adds an empty last line, so
                // "a", LF, "b", LF gives three lines.
                foreach (var line in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
                    _lines.AddLast(line);
                Trim();
            }
            RaisePropertyChanged(nameof(Text));
        }

        public void Clear()
        {
            lock (_lines)
                _lines.Clear();
            RaisePropertyChanged(nameof(Text));
        }

        private void Trim()
        {
            // Drops the oldest lines first: with MaxLineCount 3 and 5 lines, the first 2 go. Null
            // keeps all lines, and a negative value acts as 0 and empties the text.
            while (_maxLineCount != null && _lines.Count > Math.Max(0, _maxLineCount.Value))
                _lines.RemoveFirst();
        }
    }
}
