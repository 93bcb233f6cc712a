/*
 * Checks the MelneNor sorting and set helpers with small arrays whose expected order can be
 * checked by hand. The radix cases use values around 16-bit boundaries and negative values, and
 * two cases check that attached values travel with their keys.
 */
using System.Collections.Generic;
using MelneNor;
using Xunit;

public class MelneNorTests {
  [Fact]
  public void SetDifferenceKeepsOrderAndDuplicates() {
    var diff = new List<int>();
    // Items of the first list that appear in the second are dropped, here the 2. The 9 is only in
    // the second list and adds nothing, while the repeated 3 is kept in place.
    SetOperations.SetDifference(new List<int> { 3, 1, 3, 2, 5 }, new List<int> { 2, 9 }, ref diff);
    Assert.Equal(new[] { 3, 1, 3, 5 }, diff);
  }

  [Fact]
  public void MergeSortGivesLargestFirst() {
    // M_Sort returns its result in descending order, the reverse of ClampSort and RadixSort.
    Assert.Equal(new[] { 9, 7, 4, 4, 1, -2 }, MergeSort.M_Sort(new[] { 4, -2, 9, 1, 7, 4 }));
  }

  [Fact]
  public void ClampSortGivesSmallestFirst() {
    int[] ary = { 5, 3, 8, -1, 3, 0 };
    // ClampSort sorts the array in place through the ref parameter and keeps both 3s.
    Sort.ClampSort(ref ary);
    Assert.Equal(new[] { -1, 0, 3, 3, 5, 8 }, ary);
  }

  [Fact]
  public void RadixSortIntsUsesAllSixteenBitsOfEachDigit() {
    // 32768 is 2 to the 15th, so it sets only the top bit of the low 16-bit digit. It must still
    // sort above 1 and 5.
    Assert.Equal(new[] { 1, 5, 32768 }, Sort.RadixSort(new[] { 32768, 1, 5 }));
    // 70000 and 131072 are above 65535, so they differ in the upper 16-bit digit. 40000 sets the
    // low digit's top bit.
    Assert.Equal(new[] { 2, 40000, 70000, 131072 }, Sort.RadixSort(new[] { 131072, 70000, 2, 40000 }));
    // Negative numbers, one of them beyond 16 bits, must come before every positive one.
    Assert.Equal(new[] { -70000, -3, 1, 5, 32768 }, Sort.RadixSort(new[] { 5, -3, 32768, 1, -70000 }));
  }

  [Fact]
  public void RadixSortFloats() {
    Assert.Equal(new[] { 0.5f, 1.25f, 3f, 100f, 100.25f }, Sort.RadixSort(new[] { 3f, 100.25f, 100f, 0.5f, 1.25f }));
    // Negative floats must sort below positive ones, and -35000 below -1.5.
    Assert.Equal(new[] { -35000f, -1.5f, 0.5f, 2.5f }, Sort.RadixSort(new[] { 0.5f, -1.5f, 2.5f, -35000f }));
  }

  [Fact]
  public void RadixSortFloatKeysCarriesValues() {
    float[] keys = { 2.5f, 100.25f, -0.25f, 100f, -9f };
    int[] values = { 1, 2, 3, 4, 5 };
    Sort.RadixSort(ref keys, ref values);
    Assert.Equal(new[] { -9f, -0.25f, 2.5f, 100f, 100.25f }, keys);
    // Each value moves with its key. -9 came from position 5, -0.25 from 3, 2.5 from 1, 100 from 4
    // and 100.25 from 2, which gives 5, 3, 1, 4, 2.
    Assert.Equal(new[] { 5, 3, 1, 4, 2 }, values);
  }

  [Fact]
  public void RadixSortKeyValuePairsByKey() {
    var pairs = new[] { new KeyValuePair<int, int>(40000, 0), new KeyValuePair<int, int>(7, 1), new KeyValuePair<int, int>(32768, 2), new KeyValuePair<int, int>(100, 3) };
    // The pairs are ordered by key alone, and each value stays with its key.
    var sorted = Sort.RadixSort(pairs);
    Assert.Equal(new[] { 7, 100, 32768, 40000 }, System.Array.ConvertAll(sorted, p => p.Key));
    Assert.Equal(new[] { 1, 3, 2, 0 }, System.Array.ConvertAll(sorted, p => p.Value));
    // The smallest positive key first, one past 16 bits and one negative: each pass still sorts its digit.
    pairs = new[] { new KeyValuePair<int, int>(4, 0), new KeyValuePair<int, int>(70000, 1), new KeyValuePair<int, int>(-30, 2), new KeyValuePair<int, int>(17, 3) };
    Assert.Equal(new[] { -30, 4, 17, 70000 }, System.Array.ConvertAll(Sort.RadixSort(pairs), p => p.Key));
  }
}
