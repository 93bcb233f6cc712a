using System;
using System.Collections.Generic;
using System.Linq;
using MelneNor;

// Sorts the integers given on the command line with each MelneNor sort, and prints the set
// difference of the first half less the second half.
class Program {
  static void Main(string[] args) {
    int[] input = args.Select(int.Parse).ToArray();
    Console.WriteLine("M_Sort:     " + string.Join(" ", MergeSort.M_Sort((int[])input.Clone())));
    int[] clamp = (int[])input.Clone();
    Sort.ClampSort(ref clamp);
    Console.WriteLine("ClampSort:  " + string.Join(" ", clamp));
    Console.WriteLine("RadixSort:  " + string.Join(" ", Sort.RadixSort((int[])input.Clone())));
    Console.WriteLine("RadixSort (float): " + string.Join(" ", Sort.RadixSort(input.Select(i => i / 2f).ToArray())));
    var diff = new List<int>();
    int half = input.Length / 2;
    SetOperations.SetDifference(input.Take(half).ToList(), input.Skip(half).ToList(), ref diff);
    Console.WriteLine("SetDifference (first half less second): " + string.Join(" ", diff));
  }
}
