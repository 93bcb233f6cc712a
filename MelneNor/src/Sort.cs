using System;
using System.Collections.Generic;

namespace MelneNor {

	public class Sort {
    /// <summary>
    /// Exchange sorts in order of Min to Max using a int[] array
    /// </summary>
    /// <param name="ary">An int array of numbers to be sorted</param>
    public static void ClampSort(ref int[] ary) {
      // The min and max arguments are accepted but the overload always works over the whole array.
      ClampSort(ref ary, 0, ary.Length);
    }

    /// <summary>
    /// Exchange sorts in order of Min to Max using a int[] array
    /// </summary>
    /// <param name="ary">An int array of numbers to be sorted</param>
    public static void ClampSort(ref int[] ary, int min, int max) {
      int passStop = ary.Length;
      int currentIndex = passStop;
      int start = 0;
      int largestNum = int.MinValue;
      int smallestNum = int.MaxValue;
      int largestNumIndex = 0;
      int smallestNumIndex = 0;
      int numPasses = 0;
      // Each pass moves the smallest value of the unsorted window to its front and the largest to
      // its back, shrinking the window by one at each end.
      while (start < currentIndex) {
        for (int cc = start; cc < currentIndex; ++cc) {
          if (ary[cc] >= largestNum) {
            largestNum = ary[cc];
            largestNumIndex = cc;
          }
          if (ary[cc] <= smallestNum) {
            smallestNum = ary[cc];
            smallestNumIndex = cc;
          }
        }

        int temp = ary[start];
        ary[start] = smallestNum;
        ary[smallestNumIndex] = temp;
        // If the largest value sat at start it has just been moved to smallestNumIndex, so its
        // index is updated before the second swap.
        if (temp == largestNum) {
          largestNumIndex = smallestNumIndex;
        }

        int temp2 = ary[currentIndex - 1];
        ary[currentIndex - 1] = largestNum;
        ary[largestNumIndex] = temp2;
        ++numPasses;

        // After n passes the window is [n, length - n); for length 6 the passes cover 0..5, 1..4
        // and 2..3.
        currentIndex = passStop - numPasses;
        start = passStop - currentIndex;

        // Seeding the next pass with the last maximum lets any remaining value satisfy the
        // less-than-or-equal test on the smallest.
        smallestNum = largestNum;
        largestNum = int.MinValue;
        smallestNumIndex = 0;
        largestNumIndex = 0;
      }
    }

    /// <summary>
    /// Turns a float's bit pattern into a key whose unsigned order is the float's order: a negative
    /// float has all its bits flipped and any other has its sign bit set, so negatives come first.
    /// </summary>
    static int FloatRadixKey(int bits) {
      return bits ^ (bits >> 31 | int.MinValue);
    }

    /// <summary>
    /// This method will radix sort an array of float values.
    /// </summary>
    unsafe public static float[] RadixSort(float[] array) {
      // Research indicates radix sorting with floats can be done in 2 passes,
      // depending on the size of the array being sorted.

      if (array.Length == 0) return array;
      
      // Two passes of 16-bit digits taken at shifts 0 and 16 read the float's raw bits through an
      // int pointer, each pattern first turned into its FloatRadixKey.
      int indexCount = 2;
      int arraySize = 65536;
      int maxValue = 65535;
      // Buffers are sized once and the count tables are cleared on every pass.
      float[] tempArray = new float[array.Length];
      int[] count = new int[arraySize];
      int[] postCount = new int[arraySize];

      int zz = 0, ii = 0;
      for (; zz < indexCount; zz++) {
        fixed(float* pArray = array) {
          int* pInt = (int*)pArray;
          Array.Clear(count, 0, count.Length);
          Array.Clear(postCount, 0, postCount.Length);

          for (int jj = 0; jj < array.Length; jj++) {
            // Each float's key is shifted and masked to a 16-bit bucket between 0 and 65535.
            count[FloatRadixKey(pInt[jj]) >> ii & maxValue]++;
          }

          for (int jj = 1; jj < postCount.Length; jj++) {
            // Exclusive prefix sum: postCount holds each bucket's first output slot, so counts of
            // 3 and 2 give starts of 0, 3 and 5.
            postCount[jj] = postCount[jj - 1] + count[jj - 1];
          }

          for (int jj = 0; jj < array.Length; jj++) {
            // Elements are placed in input order within a bucket, which keeps the pass stable and
            // lets the second pass build on the first.
            tempArray[postCount[FloatRadixKey(pInt[jj]) >> ii & maxValue]++] = array[jj];
          }

          tempArray.CopyTo(array, 0);
        }

        ii += 16;
      }


      return array;
    }

    /// <summary>
    /// This method will radix sort both the key and value arrays based on the sorting of the key array.
    /// Key and Value arrays are expected to be the same size.
    /// </summary>
    unsafe public static void RadixSort(ref float[] keys, ref int[] values) {

      if (keys.Length == 0) return;
      // Mismatched lengths throw before any element is moved.
      if (keys.Length != values.Length) 
        throw new IndexOutOfRangeException("Keys does not have the same number of elements as Values");

     // Research indicates radix sorting with floats can be done in 2 passes,
      // depending on the size of the array being sorted.

      int indexCount = 2;
      int arraySize = 65536;
      int maxValue = 65535;
      float[] tempKeys = new float[keys.Length];
      int[] tempValues = new int[values.Length];
      int[] count = new int[arraySize];
      int[] postCount = new int[arraySize];

      int zz = 0, ii = 0;
      for (; zz < indexCount; zz++) {
        fixed(float* pArray = keys) {
          int* pInt = (int*)pArray;
          Array.Clear(count, 0, count.Length);
          Array.Clear(postCount, 0, postCount.Length);

          for (int jj = 0; jj < keys.Length; jj++) {
            count[FloatRadixKey(pInt[jj]) >> ii & maxValue]++;
          }

          for (int jj = 1; jj < postCount.Length; jj++) {
            postCount[jj] = postCount[jj - 1] + count[jj - 1];
          }

          for (int jj = 0; jj < keys.Length; jj++) {
            // The slot is read once and shared by key and value so each pair stays aligned after
            // the move.
            int last = postCount[FloatRadixKey(pInt[jj]) >> ii & maxValue];
            postCount[FloatRadixKey(pInt[jj]) >> ii & maxValue]++;
            tempKeys[last] = keys[jj];
            tempValues[last] = values[jj];
          }

          tempKeys.CopyTo(keys, 0);
          tempValues.CopyTo(values, 0);
        }
        ii += 16;
      }
    }

    /// <summary>
    /// This integer sort is meant to handle small lists of numbers and it does not require sorted lists or setup sets.
    /// Initial performance test seems to work very well on small arrays however large 3 dimensional object arrays causes this method to loose out to "sort.List(Comparison)".
    /// Many of these sorts look great but seemed to be designed for extreme large sets, working with longs, ints, etc.
    /// This is a Radix sort that is designed to handle unsorted from Min to Max or slightly sorted sets.
    /// This Algorithm appears O(n*r) where r = 2.
    /// </summary>
	  public static int[] RadixSort(int[] array) {

      // Radix sort described by 
      // http://stackoverflow.com/questions/6252105/why-is-a-radix-sort-on변-slower-then-an-onlogn-sort
      // with updates from
      // http://geeksforgeeks.org/forum/topic/code-for-the-given-problem
      // Not sure how big we could go here with cache however a great sort for data within the range
      // of a 16bit number (65535 or 2^16, max value of a word) because we get a count all of our numbers
      // with a static indexing array in one pass from right to left (1's). Then offset our counts for
      // our left to right (100's) output. We can then output our list of data to the position that is
      // the array index counter of our 1's count.
      if (array.Length == 0) return array;
      // An empty array is returned as is; otherwise array[0] is read and must exist.
      int arraySize = array.Length;
      // Using a 16 bit chunk over 2 iterations we get a complexity O(n*2)
      int indexCount = 2;
      // The most bits being used per chunk (mask to 2^16 - 1 or 65535)
      int maxValue = 65535;
      int[] postCount = new int[indexCount];
      postCount.Initialize();

      // Setup our maxValue to sort to
      int localMax = 0;
      bool needsSorting = true;
      int previousVal = array[0];
      for (int ii = 0; ii < array.Length; ++ii) {
        // localMax starts at 0, so arrays with only negative values keep it at 0.
        if (array[ii] > localMax) localMax = array[ii];
        // needsSorting is true only when no element is smaller than the one before it, meaning the
        // input is already ascending and is returned unchanged.
        if (previousVal > array[ii]) {
          needsSorting = false;
        }
        previousVal = array[ii];
      }

      // If its already sorted return
      if (needsSorting) return array;

      // 1 or 2 indexes
      postCount[0] = localMax & maxValue;
      // These derived bounds are replaced below by a fixed 65536, so every bucket table covers the
      // whole 16-bit mask.
      postCount[1] = (localMax >> 16) & maxValue;
      
      // For safety increment the value of 1
      ++postCount[0];
      ++postCount[1];

      // Just in case some overflow problems exist
      postCount[0] = 65536;
      postCount[1] = 65536;

      // If 1's are max just move to next value
      if (postCount[1] == 1) indexCount = 1;

      // Since postCount[1] is always 65536 here, indexCount stays 2 and both passes run.
      int[] tempArray = new int[array.Length];
      int ii2 = 0;

      // Weird, we should never be larger than an index of 1 but its here just-in-case
      // the wildest dreams come true in another unknown universe.
      // This essentially allows index's larger than 99 99 or index's that are left side
      // larger than 1's or the largest number, word or whatever you have
      // 256 * 256 * 2 = 131,070 or 2^((8bit)+(8bit)) + ((8bit)+(8bit))
      // 65535 * 65535 = 4,294,836,225 or 2^((16bit)+(16bit)) + ((16bit)+(16bit))
      for (int loop = 0; loop < indexCount; ++loop) {

        // This loops the entire array right to left. We generate the number of 1's or w/e value in a standard array
        // we will use this array to sort from left to right.
        int[] bucketCounts = new int[postCount[loop]];
        int[] bucketStarts = new int[postCount[loop]];
        for (int kk = 0; kk < arraySize; ++kk) {
          // Shifting allows us to move our index chunks around; flipping the sign bit puts
          // negative values in the lowest buckets of the high digit.
          bucketCounts[((array[kk] ^ int.MinValue) >> ii2) & maxValue]++;
        }

        // This offsets our index to the number of 10's, etc previous digits
        for (int mm = 1; mm < bucketStarts.Length; ++mm) {
          bucketStarts[mm] = bucketStarts[mm - 1] + bucketCounts[mm - 1];
        }

        // Rebuild our incomplete sorted list from using our offset values
        for (int nn = 0; nn < arraySize; ++nn) {
          // Each pass is stable, so the later pass at shift 16 keeps the order set by the earlier
          // pass at shift 0.
          tempArray[bucketStarts[(((array[nn] ^ int.MinValue) >> ii2) & maxValue)]++] = array[nn];
        }

        // Move our sorted values back to our array for a second pass
        tempArray.CopyTo(array, 0);
        ii2 += 16;
      }

      return array;
    }

    /// <summary>
    /// key value pair implementation of a RadixSort.
    /// </summary>
    public static KeyValuePair<int, int>[] RadixSort(KeyValuePair<int, int>[] array) {
      if (array.Length == 0) return array;
      int arraySize = array.Length;
      int indexCount = 2;
      // 16-bit digits over 2 passes, as in the int overload (mask to 2^16 - 1 or 65535)
      int maxValue = 65535;

      int maxIntValue = 0;
      bool needsSorting = true;
      // Same early exit as the int overload: input already ascending by Key comes back unchanged.
      int previousVal = array[0].Key;

      for (int ii = 0; ii < array.Length; ++ii) {
        // The high digit has its sign bit flipped, as in the int overload, so negative keys come
        // first.
        int index1 = (array[ii].Key) & maxValue;
        int index2 = ((array[ii].Key ^ int.MinValue) >> 16) & maxValue;
        if (index1 > maxIntValue) maxIntValue = index1;
        if (index2 > maxIntValue) maxIntValue = index2;
        if (previousVal > array[ii].Key) {
          needsSorting = false;
        }
        previousVal = array[ii].Key;
      }
      // Tables get one extra slot so the largest observed index is a valid position.
      maxIntValue = maxIntValue + 1;

      if (needsSorting) return array;

      KeyValuePair<int, int>[] tempArray = new KeyValuePair<int, int>[array.Length];
      int[] postCount = new int[maxIntValue];
      int[] offset = new int[maxIntValue];

      int ii2 = 0;
      for (int loop = 0; loop < indexCount; ++loop) {

        Array.Clear(postCount, 0, postCount.Length);
        Array.Clear(offset, 0, offset.Length);
        bool needsMorePasses = true;
        previousVal = (array[0].Key ^ int.MinValue) >> ii2 & maxValue;

        for (int kk = 0; kk < arraySize; ++kk) {
          int value = (array[kk].Key ^ int.MinValue) >> ii2 & maxValue;
          postCount[value]++;
          // The flag drops when some index is below the one before it; a pass whose indexes are
          // already in order moves nothing.
          if (previousVal > value) needsMorePasses = false;
          previousVal = value;
        }
        if (needsMorePasses == false) {

          for (int mm = 1; mm < offset.Length; ++mm) {
            offset[mm] = offset[mm - 1] + postCount[mm - 1];
          }

          for (int nn = 0; nn < arraySize; ++nn) {
            // A masked index above maxIntValue - 1 would overrun these tables, so their size must
            // cover every index reached on every pass.
            tempArray[offset[(array[nn].Key ^ int.MinValue) >> ii2 & maxValue]++] = array[nn];
          }

          tempArray.CopyTo(array, 0);
        }
        ii2 += 16;
      }


      return array;
    }
	}

  /// <summary>
  /// Interfaces into the Radix sorting algorithm for additional processing per element requests
  /// </summary>
  public interface IRadixSortable {
    /// <summary>
    /// A value supporting Radix sorting, this is the index being sorted.
    /// </summary>
    int RadixPosition { get; }
  }
}
