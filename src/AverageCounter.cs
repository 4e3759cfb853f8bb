/*
 * Keeps a moving average of the last N integer samples in a circular buffer with a running sum, so
 * each Update costs the same whatever N is. The first Update after construction or Reset fills
 * every slot with its value, so the average starts at that value rather than climbing up from
 * zero.
 */
namespace VeldaRio
{
    class AverageCounter
    {
        private int[] myAverageArray;
        private long myAverageSum;
        private int myAverageArrayIndex;
        private int myAverageCount = 1;
        private bool IsReset = true;

        public AverageCounter()
        {
            myAverageCount = 10;
            myAverageArray = new int[myAverageCount];
        }

        /// <summary>
        /// AverageCount must be at least 1; with 0 the array is empty, and Update then indexes slot
        /// 0 of it.
        /// </summary>
        public AverageCounter(int AverageCount)
        {
            myAverageCount = AverageCount;
            myAverageArray = new int[myAverageCount];
        }

        public void Reset()
        {
            for (int index = 0; index < myAverageCount; index++)
            {
                myAverageArray[index] = 0;
            }
            myAverageSum = 0;
            IsReset = true;
        }

        public double Update(int value)
        {
            if (IsReset)
            {
                IsReset = false;
                myAverageSum = 0;
                for (int index = 0; index < myAverageCount; index++)
                {
                    myAverageArray[index] = value;
                    myAverageSum += value;
                }
            }

            // Example with count 3: Update(5) after a reset fills [5,5,5] with sum 15, swaps 5 for
            // 5 here and returns 5; a following Update(8) gives sum 15-5+8=18 and returns 6.
            myAverageSum -= myAverageArray[myAverageArrayIndex];
            myAverageSum += value;
            myAverageArray[myAverageArrayIndex] = value;
            myAverageArrayIndex++;
            if (myAverageArrayIndex >= myAverageCount)
            {
                myAverageArrayIndex = 0;
            }
            return ((double)myAverageSum) / myAverageCount;
        }
    }
}
