// Stand-in for Yitter.IdGenerator (not served here): only the member this library calls.
using System.Diagnostics;

namespace Yitter.IdGenerator
{
    /// <summary>
    /// Snowflake-style ids: milliseconds since 2020-01-01 UTC (41 bits, good until about 2089),
    /// a 10-bit worker id and a 12-bit sequence within the millisecond.
    /// </summary>
    public static class YitIdHelper
    {
        private const int WorkerBits = 10;
        private const int SequenceBits = 12;
        private const long WorkerId = 1;
        private const long MaxSequence = (1L << SequenceBits) - 1;
        private static readonly DateTime Epoch = new(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly object Lock = new();
        // The wall clock is read once; a Stopwatch then keeps time moving forward only.
        private static readonly long StartMilliseconds = (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static long _lastMilliseconds = -1;
        private static long _sequence;

        /// <summary>Returns the next id: unique, positive and strictly rising within this process.</summary>
        public static long NextId()
        {
            lock (Lock)
            {
                var now = CurrentMilliseconds();
                if (now > _lastMilliseconds)
                {
                    _lastMilliseconds = now;
                    _sequence = 0;
                }
                else if (++_sequence > MaxSequence)
                {
                    while ((now = CurrentMilliseconds()) <= _lastMilliseconds) Thread.SpinWait(100);
                    _lastMilliseconds = now;
                    _sequence = 0;
                }
                return (_lastMilliseconds << (WorkerBits + SequenceBits)) | (WorkerId << SequenceBits) | _sequence;
            }
        }

        private static long CurrentMilliseconds() => StartMilliseconds + Clock.ElapsedMilliseconds;
    }
}
