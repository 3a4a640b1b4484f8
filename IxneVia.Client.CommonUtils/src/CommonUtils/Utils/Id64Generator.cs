using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// Snowflake-style 64-bit ids: milliseconds since 2015-01-01 UTC in the top 42 bits, the
    /// generator id in the next 10, then a 12-bit sequence, so ids from one generator rise.
    /// </summary>
    public class Id64Generator : IEnumerable<long>
    {
        private static readonly DateTime s_Epoch = new DateTime(2015, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly long m_GeneratorId;
        private int m_Sequence;

        public Id64Generator(int i_GeneratorId = 0, int i_Sequence = 0)
        {
            m_GeneratorId = i_GeneratorId & 0x3FF;
            m_Sequence = i_Sequence;
        }

        public long Next()
        {
            long milliseconds = (long)(DateTime.UtcNow - s_Epoch).TotalMilliseconds;
            long sequence = Interlocked.Increment(ref m_Sequence) & 0xFFF;
            return (milliseconds << 22) | (m_GeneratorId << 12) | sequence;
        }

        public IEnumerator<long> GetEnumerator()
        {
            while (true)
            {
                yield return Next();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
