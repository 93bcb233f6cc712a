/*
 * Builds small folder trees under the temp directory and checks what DirectoryData reports about
 * them: file, folder and byte counts, top-level size, copying, and path comparison. Each test
 * makes its own uniquely named tree with MakeTree, so the tests share no state and leave their
 * trees in place.
 */
using System.Collections.Generic;
using System.IO;
using DirectoryInformation;
using Xunit;

public class DirectoryInformationTests {
  /// <summary>
  /// The tree holds 3 files of 5, 3 and 7 bytes, 15 in all, and 2 folders below the root, "a" and
  /// "a/b". Every count asserted below is derived from these numbers.
  /// </summary>
  static string MakeTree() {
    string root = Path.Combine(Path.GetTempPath(), "dirinfo-" + Path.GetRandomFileName());
    Directory.CreateDirectory(Path.Combine(root, "a", "b"));
    File.WriteAllText(Path.Combine(root, "top.txt"), "12345");
    File.WriteAllText(Path.Combine(root, "a", "mid.txt"), "123");
    File.WriteAllText(Path.Combine(root, "a", "b", "deep.txt"), "1234567");
    return root;
  }

  [Fact]
  public void GetDirectoryInformationCountsTheWholeTree() {
    string root = MakeTree();
    var info = DirectoryData.GetDirectoryInformation(root);
    Assert.Equal(3, info.fileCount);
    Assert.Equal(2, info.directoryCount);
    Assert.Equal(15, info.DirectorySize);
    // GetDirectorySize takes only the files directly in the folder, so here it is only top.txt's 5
    // bytes and not the 15 of the whole tree.
    Assert.Equal(5, DirectoryData.GetDirectorySize(root));
    // A subfolder whose path is over 248 characters is counted but not read, and the scan goes on.
    string deep = Path.Combine(root, "a", new string('d', 250 - root.Length));
    // The new folder's path is the root, a separator, "a", a separator and 250 minus the root's
    // length in "d"s, so 253 characters whatever the root. The folder adds 1 to the folder count,
    // but its far.txt adds nothing to the file count or the size.
    Directory.CreateDirectory(deep);
    File.WriteAllText(Path.Combine(deep, "far.txt"), "12");
    info = DirectoryData.GetDirectoryInformation(root);
    Assert.Equal(3, info.fileCount);
    Assert.Equal(3, info.directoryCount);
    Assert.Equal(15, info.DirectorySize);
  }

  [Fact]
  public void GetDirectoryInformationOfAListAddsEachFoldersCounts() {
    string first = MakeTree(), second = MakeTree();
    // The third entry lies inside the first, so it is counted twice. Each tree gives 2 folders, 3
    // files and 15 bytes, and "a" alone gives 1, 2 and 10. That makes 5 folders, 8 files and 40
    // bytes.
    var list = new List<string> { first, second, Path.Combine(first, "a") };
    var info = DirectoryData.GetDirectoryInformation(ref list);
    Assert.Equal(5, info.directoryCount);
    Assert.Equal(8, info.fileCount);
    Assert.Equal(40, info.DirectorySize);
  }

  [Fact]
  public void CopyDirectoryCopiesTheFolderUnderTheDestination() {
    string root = MakeTree();
    string dest = Path.Combine(root, "copy");
    // The copy lands at dest/a and not at dest, which is why both reads go through an extra "a".
    DirectoryData.CopyDirectory(Path.Combine(root, "a"), dest);
    Assert.Equal("1234567", File.ReadAllText(Path.Combine(dest, "a", "b", "deep.txt")));
    Assert.Equal("123", File.ReadAllText(Path.Combine(dest, "a", "mid.txt")));
  }

  [Fact]
  public void BulkCopyDirectoryCopiesToEachDestinationAndEachSource() {
    string root = MakeTree();
    string d1 = Path.Combine(root, "out1"), d2 = Path.Combine(root, "out2");
    DirectoryData.BulkCopyDirectory(Path.Combine(root, "a", "b"), new[] { d1, d2 });
    Assert.True(File.Exists(Path.Combine(d1, "b", "deep.txt")));
    Assert.True(File.Exists(Path.Combine(d2, "b", "deep.txt")));
    string d3 = Path.Combine(root, "out3");
    DirectoryData.BulkCopyDirectory(new[] { Path.Combine(root, "a", "b"), Path.Combine(root, "top.txt") }, d3);
    Assert.True(File.Exists(Path.Combine(d3, "b", "deep.txt")));
    Assert.True(File.Exists(Path.Combine(d3, "top.txt")));
  }

  [Fact]
  public void IsSubDirectoryComparesWholeSegments() {
    string root = MakeTree();
    Directory.CreateDirectory(root + "x");
    Assert.True(DirectoryData.IsSubDirectory(root, Path.Combine(root, "a", "b")));
    // The root plus "x" starts with the same characters as the root but is a sibling, so a plain
    // prefix test would get this wrong. The next assert checks that a parent is not a subfolder of
    // its own child.
    Assert.False(DirectoryData.IsSubDirectory(root, root + "x"));
    Assert.False(DirectoryData.IsSubDirectory(Path.Combine(root, "a"), root));
  }

  [Fact]
  public void GetSubFolderPathJoinsLastSegmentWithTheRest() {
    char s = Path.DirectorySeparatorChar;
    string path = s + "A" + s + "B" + s + "C", sub = s + "A" + s + "B";
    // The expected result starts at the last segment of sub ("B") and goes on with the rest of
    // path ("C").
    Assert.Equal(s + "B" + s + "C", DirectoryData.GetSubFolderPath(path, sub));
  }
}
