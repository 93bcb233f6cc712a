/*
 * Fills a caller-supplied list with each element of set1 that set2 lacks, keeping set1's order and
 * duplicates.
 */
using System;
using System.Collections.Generic;

namespace MelneNor {

  public class SetOperations {
    public static void SetDifference<T>(List<T> set1, List<T> set2, ref List<T> setDifference) {
      // A null output list makes the call do nothing.
      if (setDifference == null) return;
      setDifference.Clear();
      foreach (T ele in set1) {
        if (!set2.Contains(ele)) {
          setDifference.Add(ele);
        }
      }
    }
  }
}
