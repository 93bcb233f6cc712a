namespace MelneNor {

  /// <summary>
  /// State is kept in static fields, so only one M_Sort may run at a time across all threads.
  /// </summary>
  public class MergeSort {
    private static int[] scratchAry;
    private static int[] arrayToSort;

    /// <summary>
    /// Sorts a int[] array with integers in order of Max to Min
    /// </summary>
    /// <returns>A merge sorted array</returns>
    public static int[] M_Sort(int[] aryToSort) {
      // A null input gives back null, and arrays of length 0 or 1 come back as the same instance.
      if (aryToSort == null) { return null; }
      if (aryToSort.Length == 0 || aryToSort.Length == 1) { return aryToSort; }

      // Set up the sorting array
      arrayToSort = aryToSort;
      // Set up a scratch pad array
      scratchAry = new int[arrayToSort.Length];

      // The sort works in place on the caller's array and leaves it ordered; scratchAry only holds
      // the last merge, which covers the whole range.
      RecursiveMerge(0, arrayToSort.Length);

      // The returned scratch array holds the final merge of every element, so it matches the
      // sorted input by value but is a separate array.
      return scratchAry;
    }

    private static void RecursiveMerge(int left, int right) {
      int numEleToMerge = right - left;

      // Match case found
      if (numEleToMerge == 1) return;

      // For an odd count the right half gets the extra element: 5 elements split into 2 on the
      // left and 3 on the right.
      int middle = numEleToMerge / 2;

      // Move left forward
      int leftEntry = left;

      // Move right forward
      int rightEntry = left + middle;

      // Break up the arrays
      RecursiveMerge(left, rightEntry);
      RecursiveMerge(rightEntry, right);

      // Both halves hold at least one element here because numEleToMerge is at least 2, so these
      // reads stay in range.
      int leftValue = arrayToSort[leftEntry];
      int rightValue = arrayToSort[rightEntry];

      for (int ii = 0; ii < numEleToMerge; ++ii) {

        bool isLeft = leftEntry < left + middle;
        bool isRight = rightEntry != right;
        // True when leftValue is at least rightValue, so the larger value is taken first and ties
        // go to the left half, keeping equal values in their original order.
        bool isLeftGreaterThanOrEqualRight = (leftValue > rightValue ? leftValue : rightValue) == leftValue;
        // Once the right half is used up the left half must be drained regardless of values.
        bool letTheLeftPass = !isRight || isLeftGreaterThanOrEqualRight;

        if (isLeft && letTheLeftPass) {
          scratchAry[ii] = leftValue;
          ++leftEntry;
          // The guard stops a read past the array end once the last element has been consumed; a
          // value read beyond the half is masked by the isLeft or isRight check.
          if (leftEntry < arrayToSort.Length) {
            leftValue = arrayToSort[leftEntry];
          }
        }
        else {
          scratchAry[ii] = rightValue;
          ++rightEntry;
          if (rightEntry < arrayToSort.Length) {
            rightValue = arrayToSort[rightEntry];
          }
        }
      }
      // The merge is written to scratchAry from index 0, and BlockCopy offsets are in bytes, hence
      // the multiplication by sizeof(int).
      System.Buffer.BlockCopy(scratchAry, 0, arrayToSort, left * sizeof(int), numEleToMerge * sizeof(int));
    }

    private static void RecursiveMerge2(int left, int right) {
      int numEleToMerge = right - left;

      // Match case found
      if (numEleToMerge == 1) return;

      int middle = numEleToMerge / 2;

      // Move left forward
      int leftEntry = left;

      // Move right forward
      int rightEntry = left + middle;

      // Break up the arrays
      RecursiveMerge2(left, rightEntry);
      RecursiveMerge2(rightEntry, right);

      int leftValue = arrayToSort[leftEntry];
      int rightValue = arrayToSort[rightEntry];

      for (int ii = 0; ii < numEleToMerge; ++ii) {

        bool preferLeft = leftValue < rightValue;

        if (preferLeft) {
          ++leftEntry;

          // Advance my entries
          if (leftEntry < arrayToSort.Length) {
            leftValue = arrayToSort[leftEntry];
            scratchAry[left + ii] = leftValue;
          }
        }
        else {
          ++rightEntry;

          // Advance my entries
          if (rightEntry < arrayToSort.Length) {
            rightValue = arrayToSort[rightEntry];
            scratchAry[left + ii] = rightValue;
          }
        }
      }
    }
  }
}
