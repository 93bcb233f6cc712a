using System;
using DirectoryInformation;

// Prints the size and counts of the folder given first on the command line and, when a second
// folder is given, copies the first into it.
class Program {
  static void Main(string[] args) {
    args = Array.ConvertAll(args, a => System.IO.Path.GetFullPath(a).TrimEnd(System.IO.Path.DirectorySeparatorChar));
    var info = DirectoryData.GetDirectoryInformation(args[0]);
    Console.WriteLine("files: " + info.fileCount + ", folders: " + info.directoryCount + ", size: " + info.GetSize() + " " + info.GetSizeType);
    if (args.Length > 1) {
      DirectoryData.CopyDirectory(args[0], args[1]);
      Console.WriteLine("copied into " + args[1] + "; inside it: " + DirectoryData.IsSubDirectory(args[1], args[1] + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileName(args[0])));
    }
  }
}
