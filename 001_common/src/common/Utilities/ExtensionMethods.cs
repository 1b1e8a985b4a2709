/*
 * Extension helpers for async waits, reflection, binary packing and parsing, hex and ASCII text,
 * string formatting, type checks, UI dispatch and dictionary lookup. The byte readers take an
 * index by ref and advance it past what they read, so a caller can decode a buffer field by field
 * with one shared cursor. The non-ref overloads start at a copy of the index and leave the
 * caller's value unchanged. The AddRangeN writers are the counterpart: they append values in
 * big-endian order. Many error paths build their message with SafeStringFormat, so a bad format
 * string cannot itself throw.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using common.Properties;
using Nito.AsyncEx;
using common.ServicePort;
using uint8_t = common.ServicePort.common.uint8_t;

#endregion

namespace common.Utilities {
    public static class ExtensionMethods {

        /// <summary>
        /// The assembly's types that load: a type whose dependency cannot be resolved is left out.
        /// </summary>
        public static Type[] GetLoadableTypes ( this Assembly assembly ) {
            try {
                // GetTypes throws when any type fails to load, so the partial result is taken from
                // the exception instead.
                return assembly.GetTypes ();
            }
            catch (ReflectionTypeLoadException e) {
                // The exception's Types array holds null at each position whose type failed to
                // load, so those slots are filtered out.
                return e.Types.Where ( type => type != null ).ToArray ();
            }
        }

        public static CancellationToken AsNonNullToken ( this CancellationToken? token, TimeSpan? timeout = null ) {
            // A caller token always wins; otherwise a timeout gives a token that cancels itself
            // after that span, and with neither the result can never be cancelled.
            return token ?? (timeout == null ? CancellationToken.None : new CancellationTokenSource ( timeout.Value ).Token);
        }

        public static async Task WaitWithTimeoutAsync ( this AsyncAutoResetEvent ev, TimeSpan? timeOut = null, CancellationToken? cancellationToken = null, string timeoutMessage = null ) {
            // Ten seconds applies only when no timeout is passed; if the caller passes a token
            // without a timeout, the wait ends only through that token.
            var timeSpan = timeOut ?? TimeSpan.FromSeconds ( 10 );
            var token = cancellationToken ?? new CancellationTokenSource ( timeSpan ).Token;
            if (cancellationToken.HasValue && timeOut.HasValue) {
                // both given: whichever comes first ends the wait
                token = CancellationTokenSource.CreateLinkedTokenSource ( token, new CancellationTokenSource ( timeSpan ).Token ).Token;
            }

            // Whatever the cause of cancellation, the caller sees a TimeoutException, never a
            // TaskCanceledException.
            try {
                await ev.WaitAsync ( token ).ConfigureAwait ( false );
            }
            catch (TaskCanceledException) {
                // The TaskCanceledException is abstracted as a TimeoutException
                if (!string.IsNullOrEmpty ( timeoutMessage )) {
                    // A non-empty message takes priority, so the text no longer tells a timeout
                    // from a caller cancellation.
                    throw new TimeoutException ( timeoutMessage );
                }
                // With no caller token, or one that is not cancelled, the timer caused the cancel;
                // the message shows the span, and timeoutMessage is empty at this point.
                if (!cancellationToken.HasValue || !cancellationToken.Value.IsCancellationRequested) {
                    throw new TimeoutException ( $"Timed out waiting {timeSpan} for {timeoutMessage}" );
                }
                // The caller's own token was cancelled, which is still reported as a
                // TimeoutException.
                throw new TimeoutException ( "WaitWithTimeoutAsync - token was cancelled" );
            }
        }

        /// <summary>
        /// The Try method returns false if the task is already completed, faulted or cancelled;
        /// this helper then logs the current status instead of throwing, and a null logger silences
        /// it.
        /// </summary>
        public static void SetExceptionEx<T> ( this TaskCompletionSource<T> tcs, Exception ex, Logger logger ) {
            if (!tcs.TrySetException ( ex )) {
                logger?.LogWarning ( $"SetException failure for task in state {tcs.Task.Status}" );
            }
        }

        public static void SetExceptionEx ( this TaskCompletionSource tcs, Exception ex, Logger logger ) {
            if (!tcs.TrySetException ( ex )) {
                logger?.LogWarning ( $"SetException failure for task in state {tcs.Task.Status}" );
            }
        }

        /// <summary>
        /// Cancels the task if it has not completed; a second completion only logs a warning.
        /// </summary>
        public static void SetCanceledEx ( this TaskCompletionSource tcs, Logger logger ) {
            if (!tcs.TrySetCanceled ()) {
                logger?.LogWarning ( $"TrySetCanceled failure for task in state {tcs.Task.Status}" );
            }
        }

        public static void SetCanceledEx<T> ( this TaskCompletionSource<T> tcs, Logger logger ) {
            if (!tcs.TrySetCanceled ()) {
                logger?.LogWarning ( $"TrySetCanceled failure for task in state {tcs.Task.Status}" );
            }
        }

        /// <summary>
        /// Sets the result once; a later call is logged and ignored, so the first outcome stands.
        /// </summary>
        public static void SetResultEx<T> ( this TaskCompletionSource<T> tcs, T value, Logger logger ) {
            if (!tcs.TrySetResult ( value )) {
                logger?.LogWarning ( $"TrySetResult failure for task in state {tcs.Task.Status}" );
            }
        }

        public static Task RunAsync ( this Action action, CancellationToken? token = null ) {
            // A null action gives a task that completes doing nothing; the token only stops the
            // work from starting if it is already cancelled.
            return Task.Run ( () => action?.Invoke (), token ?? CancellationToken.None );
        }

        /// <summary>
        /// The source starts its timer at once, so the span counts from this call.
        /// </summary>
        public static CancellationTokenSource AsCancellationTokenSource ( this TimeSpan timeout ) {
            return new CancellationTokenSource ( timeout );
        }

        public static CancellationToken AsCancellationToken ( this TimeSpan timeout ) {
            // The source is not kept, so the token can only be cancelled by its timer.
            return timeout.AsCancellationTokenSource ().Token;
        }

        /// <summary>
        /// Compare floats
        /// </summary>
        /// <param name="f1"></param>
        /// <param name="f2"></param>
        /// <param name="epsilon">Floats are never exactly equal. Epsilon = max error</param>
        /// <returns>true when both args are NaN, false when only one of them is NaN</returns>
        public static bool IsNearlyEqual ( this float f1, float f2, float epsilon = float.Epsilon ) {
            // NaN never compares equal, so two NaNs are matched here before the subtraction.
            if (Single.IsNaN ( f1 ) && Single.IsNaN ( f2 )) {
                return true;
            }

            // With the default epsilon only values at most the smallest positive float apart count
            // as equal; e.g. 1.0f and 1.0000001f with epsilon 0.001 give true.
            return Math.Abs ( f1 - f2 ) <= epsilon;
        }

        public static byte[] AsBytes ( this float val, bool bigEndian = false ) {
            var bytes = BitConverter.GetBytes ( val );
            // The bytes are reversed whenever the host order differs from the order asked for, so
            // the result does not depend on the machine; on a little-endian host, bigEndian true
            // turns 3F 80 00 00 in memory order 00 00 80 3F back to 3F 80 00 00 for 1.0f.
            if (bigEndian == BitConverter.IsLittleEndian) {
                Array.Reverse ( bytes );
            }
            return bytes;
        }

        /// <summary>
        /// Formats an array of bytes as hexadecimal text
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="format">e.g. "{1}", {0} is the length, {1} is the text</param>
        /// <param name="sep"></param>
        /// <returns></returns>
        public static string AsHexString ( this IEnumerable<byte> bytes, string format = "{1}", string sep = "" ) {
            if (bytes == null) {
                return "";
            }
            // A list is reused as is; other sequences are materialised once so Count and the join
            // do not enumerate twice.
            var list = bytes as IList<byte> ?? bytes.ToList ();
            // Each byte becomes two uppercase hex digits; e.g. [0x0A, 0xFF] with format "{0}
            // bytes:[{1}]" gives "2 bytes:[0AFF]".
            return string.Format ( format, list.Count (), string.Join ( sep, list.Select ( b => b.ToString ( "X02" ) ) ) );
        }

        public static uint8_t[] AsUint8Array ( [NotNull] this IEnumerable<byte> bytes ) {
            // Each byte is converted through uint8_t's explicit conversion; the result has the
            // same length as the input.
            return bytes.Select ( b => (uint8_t)b ).ToArray ();
        }

        public static string AsHexString ( this eWciDiag diag ) {
            // Zero has no set flags, so it is formatted directly and no enum names are searched.
            if (diag == 0)
                return "Sx0()";

            // Every nonzero member whose bits are all present in diag is listed, so a member made
            // of several bits appears alongside its single-bit members; the first nine characters
            // of each name are dropped.
            var names = Enum.GetValues ( typeof ( eWciDiag ) ).Cast<eWciDiag> ().Where ( s => (diag & s) == s && s != 0 ).Select ( s => s.ToString ().Substring ( 9 ) );
            // The value is printed in hex without padding, followed by the matched names joined
            // with "|".
            return string.Format ( "Sx{0:X}({1})", (uint)diag, string.Join ( "|", names ) );
        }

        public static string AsHexString ( this IEnumerable<uint8_t> bytes, string format = "{1}" ) {
            if (bytes == null) {
                // Unlike the byte overload, a null sequence gives the text "null" here, not an
                // empty string.
                return "null";
            }
            var list = bytes as IList<uint8_t> ?? bytes.ToList ();

            // Elements are compared with null, so a null uint8_t element is possible here and must
            // be settled before the cast to byte.
            if (list.Any ( b => b == null )) {
                // some were nulls, some were not.
                if (list.Count ( b => b == null ) == list.Count) {
                    // A sequence where every element is null prints as empty text; a mix of null
                    // and set elements throws.
                    return "";
                }
                throw new ArgumentException ( "Cannot convert an uint8_t array with some nulls to text. {0} items of {1} are null.".SafeStringFormat ( list.Count ( b => b == null ), list.Count ) );
            }

            // The elements are cast to bytes and formatted with the byte overload, using its empty
            // separator.
            return list.Select ( ui => (byte)ui ).AsHexString ( format );
        }

        public static string AsHexVerbose ( this IEnumerable<byte> bytes ) {
            // A null input gives "0 bytes:null"; otherwise the output has the form "3
            // bytes:[0102FF]".
            return bytes == null ? "0 bytes:null" : bytes.AsHexString ( "{0} bytes:[{1}]" );
        }

        public static string AsAsciiText ( this IEnumerable<byte> bytes, bool ignoreZeroTermination = false ) {
            // Decoding stops at the first zero byte unless ignoreZeroTermination is set; e.g. 41
            // 00 42 gives "A", or "A\0B" when zeros are kept.
            return bytes == null ? "" : Encoding.ASCII.GetString ( bytes.TakeWhile ( b => ignoreZeroTermination || b != 0 ).ToArray () );
        }


        /// <summary>
        /// Reads one zero-terminated string starting at payloadIx and leaves payloadIx on the byte
        /// after the terminator, ready for the next field.
        /// </summary>
        public static string AsAsciiText ( this IEnumerable<byte> buffer, ref int payloadIx ) {
            var startOffset = payloadIx;
            var array = buffer as byte[] ?? buffer.ToArray ();
            // The scan stops at the first zero byte or at the end of the buffer.
            while (payloadIx < array.Length && array[payloadIx] != 0) {
                payloadIx++;
            }

            // The slice holds no zero byte, so the decoder keeps all of it; e.g. 41 42 00 43 from
            // index 0 gives "AB".
            var text = array.Skip ( startOffset ).Take ( payloadIx - startOffset ).ToArray ().AsAsciiText ();

            // The terminator is skipped; without one, payloadIx ends one past the buffer length.
            payloadIx++;
            return text;
        }

        public static string AsAsciiTextSafe ( this IEnumerable<byte> bytes ) {
            // The bytes are cut at the first zero byte before control characters are replaced.
            return bytes.AsAsciiText ().AsAsciiTextSafe ();
        }

        public static string AsAsciiTextSafe ( this string s ) {
            // IRT6269-1237 replace all control characters with inverted!
            var bytes = s.Select ( c => (byte)(Char.IsControl ( c ) ? '¿' : c) ).ToArray ();
            return Encoding.GetEncoding ( "ISO-8859-1" ).GetString ( bytes );
        }

        public static float AsFloat ( this IEnumerable<byte> buffer, int ix = 0, bool reverseBytes = false ) {
            return buffer.AsFloat ( ref ix, reverseBytes );
        }


        /// <summary>
        /// The float is read in host byte order unless reverseBytes flips the four bytes first.
        /// </summary>
        public static float AsFloat ( this IEnumerable<byte> buffer, ref int ix, bool reverseBytes = false ) {
            var floatBytes = buffer.Skip ( ix ).Take ( sizeof ( float ) ).ToArray ();
            if (reverseBytes) {
                Array.Reverse ( floatBytes );
            }
            // The index moves forward before the conversion; if fewer than four bytes remained,
            // BitConverter then throws and the caller's index is already advanced.
            ix += sizeof ( float );
            return BitConverter.ToSingle ( floatBytes, 0 );
        }

        public static uint AsUint32 ( [NotNull] this IEnumerable<byte> buffer, ref int ix, bool reverseBytes = false ) {
            if (buffer == null) {
                throw new ArgumentNullException ( "buffer" );
            }
            // Skip and Take give fewer than four bytes when the buffer ends early, which the next
            // check turns into an error.
            var word4Bytes = buffer.Skip ( ix ).Take ( 4 ).ToArray ();
            if (word4Bytes.Length != 4) {
                throw new ArgumentException ( "buffer must contain at least 4 bytes - it only contained {0} bytes".SafeStringFormat ( word4Bytes.Length ) );
            }
            if (reverseBytes) {
                // Reversing reads the opposite of host order; on a little-endian host bytes 00 00
                // 01 00 then give 256.
                Array.Reverse ( word4Bytes );
            }
            // The index advances only after the length check passes, so a failed read leaves it
            // unchanged.
            ix += word4Bytes.Length;
            return BitConverter.ToUInt32 ( word4Bytes, 0 );
        }

        /// <summary>
        /// The index is a copy, so the caller's value does not move; this overload suits a single
        /// read.
        /// </summary>
        public static uint AsUint32 ( [NotNull] this IEnumerable<byte> buffer, int ix = 0, bool reverseBytes = false ) {
            return buffer.AsUint32 ( ref ix, reverseBytes );
        }

        public static ushort AsUint16 ( [NotNull] this IEnumerable<byte> buffer, ref int ix, bool reverseBytes = false ) {
            if (buffer == null) {
                throw new ArgumentNullException ( "buffer" );
            }
            // Two bytes are read in host order; e.g. 34 12 on a little-endian host gives 0x1234.
            var word1Bytes = buffer.Skip ( ix ).Take ( 2 ).ToArray ();
            if (word1Bytes.Length != 2) {
                throw new ArgumentException ( "buffer must contain at least 2 bytes - it only contained {0} bytes".SafeStringFormat ( word1Bytes.Length ) );
            }
            if (reverseBytes) {
                Array.Reverse ( word1Bytes );
            }
            ix += word1Bytes.Length;
            return BitConverter.ToUInt16 ( word1Bytes, 0 );
        }

        public static ushort AsUint16 ( [NotNull] this IEnumerable<byte> buffer, int ix = 0, bool reverseBytes = false ) {
            return buffer.AsUint16 ( ref ix, reverseBytes );
        }

        public static ushort AsUint16 ( [NotNull] this IEnumerable<uint8_t> buffer, int ix = 0, bool reverseBytes = false ) {
            // Each uint8_t is cast to byte lazily, then read with a private copy of ix.
            return buffer.Select ( ui8 => (byte)ui8 ).AsUint16 ( ref ix, reverseBytes );
        }

        public static T AsSafeEnum<T> ( [NotNull] this IEnumerable<byte> buffer, ref int ix, bool reverseBytes = false ) where T : struct, IConvertible {
            // The constraint cannot require an enum, so it is checked at run time.
            if (!typeof ( T ).IsEnum) {
                throw new NotSupportedException ( "Type must be an enum!" );
            }
            var sval = buffer.AsUint16 ( ref ix, reverseBytes );
            // The raw value is accepted only if SafeEnum defines it; it is then converted to T.
            if (Enum.IsDefined ( typeof ( SafeEnum ), sval )) {
                return (T)Enum.ToObject ( typeof ( T ), sval );
            }
            // The ix in the message is already past the two bytes read, and the whole buffer is
            // shown in hex.
            throw new ArgumentException ( "Expected safe enum at ix={0}. Found {1:X}, which is not a valid SafeEnum. Entire buffer was {2}".SafeStringFormat ( ix, sval, buffer.AsHexString () ) );
        }


        public static short AsInt16 ( [NotNull] this IEnumerable<byte> buffer, ref int ix, bool reverseBytes = false ) {
            if (buffer == null) {
                throw new ArgumentNullException ( "buffer" );
            }
            // Same pattern as AsUint16 but the two bytes are read as a signed value, so FF FF
            // gives -1.
            var word1Bytes = buffer.Skip ( ix ).Take ( 2 ).ToArray ();
            if (word1Bytes.Length != 2) {
                throw new ArgumentException ( "buffer must contain at least 2 bytes - it only contained {0} bytes".SafeStringFormat ( word1Bytes.Length ) );
            }
            if (reverseBytes) {
                Array.Reverse ( word1Bytes );
            }
            ix += word1Bytes.Length;
            return BitConverter.ToInt16 ( word1Bytes, 0 );
        }

        public static short AsInt16 ( [NotNull] this IEnumerable<uint8_t> buffer, int ix = 0 ) {
            // This overload has no reverseBytes option, so the bytes are always read in host
            // order.
            return buffer.Select ( ui8 => (byte)ui8 ).AsInt16 ( ref ix );
        }

        public static T? As<T> ( this IEnumerable<byte> data ) where T : struct {
            // A byte array is used directly; other sequences are copied once.
            var array = data as byte[] ?? data?.ToArray ();
            // A null or empty input yields null rather than an exception; a buffer shorter than
            // the requested type still throws from the reader.
            if (data == null || !array.Any ()) {
                return null;
            }
            object val;
            if (typeof ( T ) == typeof ( uint )) {
                val = array.AsUint32 ();
            }
            else if (typeof ( T ) == typeof ( float )) {
                val = array.AsFloat ();
            }
            else if (typeof ( T ) == typeof ( ushort )) {
                val = array.AsUint16 ();
            }
            else if (typeof ( T ) == typeof ( byte )) {
                // A byte result takes only the first element and ignores any further bytes.
                val = array[0];
            }
            else {
                // Only uint, float, ushort and byte are handled; any other type throws with its
                // name.
                throw new NotSupportedException ( typeof(T).Name);
            }
            // The boxed value is unboxed to T, which matches because each branch produced exactly
            // that type.
            return (T)val;
        }

        public static byte[] AsBytes ( this uint val, bool bigEndian = false ) {
            var bytes = BitConverter.GetBytes ( val );
            // Same host-independent ordering as the float overload; 1u with bigEndian gives 00 00
            // 00 01.
            if (bigEndian == BitConverter.IsLittleEndian) {
                Array.Reverse ( bytes );
            }
            return bytes;
        }

        public static int AsInt32 ( [NotNull] this IEnumerable<byte> buffer, ref int ix, bool reverseBytes = false ) {
            if (buffer == null) {
                throw new ArgumentNullException ( "buffer" );
            }
            // Same pattern as AsUint32 but read as a signed value, so FF FF FF FF gives -1.
            var word4Bytes = buffer.Skip ( ix ).Take ( 4 ).ToArray ();
            if (word4Bytes.Length != 4) {
                throw new ArgumentException ( "buffer must contain at least 4 bytes - it only contained {0} bytes".SafeStringFormat ( word4Bytes.Length ) );
            }
            if (reverseBytes) {
                Array.Reverse ( word4Bytes );
            }
            ix += word4Bytes.Length;
            return BitConverter.ToInt32 ( word4Bytes, 0 );
        }

        public static DateTime AsUnixTime ( this uint unixTimeSeconds, uint ms = 0 ) {
            // The epoch is marked as UTC, so the result is a UTC time; e.g. 86400 seconds plus 500
            // ms gives one day and half a second after the epoch.
            var utc = new DateTime ( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
            utc = utc.AddSeconds ( unixTimeSeconds );
            if (ms != 0) {
                utc = utc.AddMilliseconds ( ms );
            }
            return utc;
        }

        public static DateTime AsTaiTime ( this uint TotalSeconds ) {
            // A fixed 36 seconds is added to every input before the offset from the 1958 epoch is
            // applied.
            uint leapSeconds = 36;
            // No DateTimeKind is given, so the result is Unspecified, unlike AsUnixTime.
            var tai = new DateTime ( 1958, 1, 1, 0, 0, 0 );
            tai = tai.AddSeconds ( TotalSeconds + leapSeconds );
            return tai;
        }

        public static byte[] AsBytes ( this int val, bool bigEndian = false ) {
            var bytes = BitConverter.GetBytes ( val );
            if (bigEndian == BitConverter.IsLittleEndian) {
                Array.Reverse ( bytes );
            }
            return bytes;
        }

        /// <summary>
        /// Returns host byte order; a call with no argument binds to this overload rather than the
        /// one with an optional flag.
        /// </summary>
        public static byte[] AsBytes ( this ushort val ) {
            return BitConverter.GetBytes ( val );
        }

        public static ushort SwapEndian ( this ushort ushortNum ) {
            // The bytes are taken in host order and read back reversed, so 0x1234 becomes 0x3412
            // on any host.
            return ushortNum.AsBytes ().AsUint16(0,true);
        }


        /// <summary>
        /// Unlike the uint and int overloads, this flag reverses without looking at host order, so
        /// on a little-endian host true gives big-endian output.
        /// </summary>
        public static byte[] AsBytes ( this ushort val, bool reverseBytes = false ) {
            var bytes = BitConverter.GetBytes ( val );
            if (reverseBytes) {
                Array.Reverse ( bytes );
            }
            return bytes;
        }

        /// <summary>
        /// Get the low byte
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static byte LowByte ( this ushort val ) => (byte)((val & 0xFF));

        // ReSharper disable once InconsistentNaming
        public static byte HighByte ( this ushort val ) => (byte)(((val >> 8) & 0xFF));

        public static byte[] AsBytes ( this float f ) {
            return BitConverter.GetBytes ( f );
        }

        public static uint8_t[] AsUint8Array ( [NotNull] this string text ) {
            // The text is parsed as hex pairs, not encoded as characters; e.g. "0A FF" gives two
            // elements.
            return text.AsBytes ().AsUint8Array ();
        }

        public static List<byte> AsBytesList ( [NotNull] this string text, IEnumerable<string> charsToRemove = null ) {
            if (text == null) {
                throw new ArgumentNullException ( "text" );
            }
            // Spaces are always removed; each string in charsToRemove is then removed in turn.
            text = text.Replace ( " ", "" );
            if (charsToRemove != null) {
                text = charsToRemove.Aggregate ( text, ( current, s ) => current.Replace ( s, "" ) );
            }
            // Each byte needs exactly two hex digits, so an odd count such as "ABC" is rejected
            // before any parsing.
            if ((text.Length%2) != 0) {
                throw new ArgumentException ( "Length of text must be an even number. Was {0}".SafeStringFormat ( text.Length ) );
            }

            // allocate some reasonable buffer size
            var bytes = new List<byte> ( text.Length/2 );

            for (var ix = 0; ix < text.Length; ix += 2) {
                var str = text.Substring ( ix, 2 );
                byte num;
                // Invariant culture keeps parsing independent of the machine's locale; a pair such
                // as "G1" throws with its position in the cleaned text.
                if (!byte.TryParse ( str, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out num )) {
                    throw new ArgumentException ( "Cannot convert '{0}'@{1} in '{2}' to a byte".SafeStringFormat ( str, ix, text ) );
                }
                bytes.Add ( num );
            }

            return bytes;
        }

        public static byte[] AsBytes ( this string text, IEnumerable<string> charsToRemove = null ) {
            // Same parsing and errors as AsBytesList, returned as an array.
            return text.AsBytesList ( charsToRemove ).ToArray ();
        }

        [StringFormatMethod ( "format" )]
        public static string SafeStringFormat ( this string format, params object[] args ) {
            // With no arguments the format is returned untouched, so braces in it never cause an
            // exception.
            if (args == null || args.Length == 0) {
                return format;
            }
            try {
                return string.Format ( format, args );
            }
            catch (FormatException ex) {
                // A FormatException is logged as a trace warning and the unformatted text is
                // returned, so an error message built with this can never fail itself.
                Trace.TraceWarning ( "String formatting error in format '{0}': {1}", format, ex );
                return format;
            }
        }

        public static string SafePathFormat(this string filename) {
            // Each character the platform forbids in file names is replaced with '_'; e.g. "a/b"
            // becomes "a_b".
            var badCharacters = Path.GetInvalidFileNameChars();
            foreach (var c in badCharacters)
                filename = filename.Replace(c, '_');
            return filename;
        }
        public static string Truncate ( this string s, int maxLength ) {
            // Null, empty and short strings are returned as is; e.g. "abcdef" with 3 gives "abc".
            return (string.IsNullOrEmpty ( s ) || (s.Length < maxLength)) ? s : s.Substring ( 0, maxLength );
        }

        public static string TruncateStart ( this string s, int maxLength ) {
            // Keeps the last maxLength characters; e.g. "abcdef" with 3 gives "def".
            return string.IsNullOrEmpty ( s ) || (s.Length < maxLength) ? s : s.Substring ( s.Length-maxLength );
        }


        public static bool IsInteger (this object anObject ) {
            if (anObject == null) {
                return false;
            }
            // A Type argument is tested directly; any other object is tested by its runtime type.
            var t = anObject as Type ?? anObject.GetType ();
            // Nullable.GetUnderlyingType returns null for a non-nullable type, so the second test
            // then simply fails; typeof(int?) gives true, while a long gives false.
            return IntegerTypes.Contains ( t ) || IntegerTypes.Contains ( Nullable.GetUnderlyingType ( t ) );
        }

        public static bool IsUnsignedInteger ( this object anObject ) {
            if (anObject == null) {
                return false;
            }
            var t = anObject as Type ?? anObject.GetType ();
            return UnsignedIntegerTypes.Contains ( t ) || UnsignedIntegerTypes.Contains ( Nullable.GetUnderlyingType ( t ) );
        }

        /// <summary>
        /// Keyword and framework names denote the same types, so the set holds int, short, ushort,
        /// uint and byte.
        /// </summary>
        private static readonly HashSet<Type> IntegerTypes = new HashSet<Type> ( new [] {typeof ( int ), typeof ( ushort ), typeof ( uint ), typeof ( byte ), typeof ( byte ), typeof ( UInt16 ), typeof ( UInt32 ), typeof ( Int16 ), typeof ( Int32 )} );

        /// <summary>
        /// Holds uint, ushort and byte; IsUnsignedInteger tests against it the same way IsInteger
        /// does.
        /// </summary>
        private static readonly HashSet<Type> UnsignedIntegerTypes = new HashSet<Type> ( new [] { typeof ( uint ), typeof ( ushort ), typeof ( byte ), typeof ( byte ), typeof ( UInt16 ), typeof ( UInt32 ) } );

        public static void SafeUIInvoke ( this Dispatcher dispatcher, Action action ) {
            // Without a dispatcher, or when already on its thread, the action runs synchronously
            // before this returns.
            if (dispatcher == null || dispatcher.CheckAccess ()) {
                action.Invoke ();
            }
            else {
                // From another thread the action is queued and this returns at once, without
                // waiting for it to run.
                dispatcher.BeginInvoke ( DispatcherPriority.Normal, action );
            }
        }

        public static bool HasAnyFlagSet<T> ( this T val, T flags ) where T : struct, IConvertible {
            if (!typeof ( T ).IsEnum) {
                throw new NotSupportedException ( "T must be an enum, but was {0}".SafeStringFormat ( typeof ( T ).Name ) );
            }
            // Both values are unboxed to uint and masked; e.g. value 0x4 and flags 0x5 give true
            // here but false in HasFlagSet.
            return ((uint)(object)val & (uint)(object)flags) != 0;
        }

        public static bool HasFlagSet<T> ( this T val, T flags ) where T : struct, IConvertible {
            if (!typeof ( T ).IsEnum) {
                throw new NotSupportedException ( "T must be an enum, but was {0}".SafeStringFormat ( typeof ( T ).Name ) );
            }
            // True only when every bit of flags is present in the value; flags of zero always give
            // true.
            return ((uint)(object)val & (uint)(object)flags) == (uint)(object)flags;
        }

        // ReSharper disable once InconsistentNaming
        public static bool HasFlagSetByte<T> ( this T val, T flags ) where T : struct, IConvertible {
            if (!typeof ( T ).IsEnum) {
                throw new NotSupportedException ( "T must be an enum, but was {0}".SafeStringFormat ( typeof ( T ).Name ) );
            }
            // Same test as HasFlagSet on byte-sized values, unboxed to byte.
            return ((byte)(object)val & (byte)(object)flags) == (byte)(object)flags;
        }

        /// <summary>
        /// A null handler means no subscribers, so nothing is invoked.
        /// </summary>
        public static void Raise<T> ( this EventHandler<T> handler, object sender, T args ) where T : EventArgs => handler?.Invoke ( sender, args );

        /// <summary>
        /// The epoch is converted to local time, so dateTime is taken as local; the cast drops any
        /// fractional second.
        /// </summary>
        public static int ToUnixTimestamp ( this DateTime dateTime ) => (int)(dateTime-new DateTime ( 1970, 1, 1 ).ToLocalTime ()).TotalSeconds;

        /// <summary>
        /// Each AddRangeN appends in big-endian order; the uint, float and int overloads do so on
        /// any host.
        /// </summary>
        public static void AddRangeN ( this List<byte> list, uint item ) => list.AddRange ( item.AsBytes ( true ) );

        public static void AddRangeN ( this List<byte> list, float item ) => list.AddRange ( item.AsBytes ( true ) );

        public static void AddRangeN ( this List<byte> list, ushort item ) => list.AddRange ( item.AsBytes ( true ) );

        public static void AddRangeN ( this List<byte> list, int item ) => list.AddRange ( item.AsBytes ( true ) );

        /// <summary>
        /// The cast keeps the two's-complement bits, so -1 appends FF FF.
        /// </summary>
        public static void AddRangeN ( this List<byte> list, short item ) => list.AddRange ( ((ushort)item).AsBytes ( true ) );

        /// <summary>
        /// A single byte has no order, so it is appended as is.
        /// </summary>
        public static void AddRangeN ( this List<byte> list, byte item ) => list.Add ( item );

        public static void WaitForCompleteOrAbort ( this Thread t ) {
            // A null or finished thread needs no join and returns at once.
            if (t == null || !t.IsAlive) {
                return;
            }
            // The thread gets five seconds to finish on its own before Abort is called.
            if (!t.Join ( TimeSpan.FromSeconds ( 5 ) )) {
                var logger = new Logger ( $"Thread({t.Name}" );
                logger.LogWarning ( "Thread did not terminate within 5 seconds. Forcing thread abort" );
                t.Abort ();
            }
        }

        /// <summary>
        /// Gives the sortable date and time to the second, followed by a dot and three-digit
        /// milliseconds.
        /// </summary>
        public static string ToLogFormat ( this DateTime dt ) => $"{dt:s}.{dt:fff}";

        public static TValue Get<TKey, TValue> ( this IDictionary<TKey, TValue> dict, TKey key, TValue valueIfMissing = default ( TValue ), bool allowMissing = false ) {
            if (dict == null) {
                throw new ArgumentNullException ( nameof ( dict ) );
            }
            try {
                // The indexer throws KeyNotFoundException for a missing key, which the catch
                // handles.
                return dict[key];
            }
            catch (KeyNotFoundException e) {
                // valueIfMissing is used only when allowMissing is true; by default a missing key
                // still throws.
                if (allowMissing) {
                    return valueIfMissing;
                }
                // The new message appends every key in the dictionary, to show what was available.
                throw new KeyNotFoundException ( $"{e.Message}. Keys are {string.Join ( ",", dict.Keys )}" );
            }
        }

        #region Logging

        /// <summary>
        /// Only direct inner exceptions are joined; messages nested deeper are not included.
        /// </summary>
        public static string ExceptionMessages ( this AggregateException ex ) => string.Join ( ",", ex.InnerExceptions.Select ( inner => inner.Message ) );

        #endregion



    }
}
