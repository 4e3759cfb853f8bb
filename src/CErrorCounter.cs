/*
 * Counts events in a repeating cycle of maxCount. UpdateCounter wraps the count to zero on
 * reaching the limit, so CheckCount is true at the start, after ResetCounter, and after every
 * maxCount-th update.
 */
using System;

namespace VeldaRio
{
    class CErrorCounter
    {
        ulong m_maxCount;
        ulong m_currentCount;

        public CErrorCounter(UInt64 maxCount)
        {
            this.m_maxCount = maxCount;
            m_currentCount = 0;
        }

        public void ResetCounter()
        {
            this.m_currentCount = 0;
        }

        public void UpdateCounter()
        {
            m_currentCount++;
            // With maxCount 3 the count runs 1, 2, 0, so CheckCount is true on every third update;
            // with maxCount 1 every update resets the count.
            if (this.m_currentCount >= this.m_maxCount)
            {
                this.m_currentCount = 0;
            }
        }

        public Boolean CheckCount()
        {
            if (0 == MathMod(this.m_currentCount, this.m_maxCount))
            {
                return true;
            }
            return false;
        }

        static ulong MathMod(ulong a, ulong b)
        {
            return (a % b + b) % b;
        }
    }
}
