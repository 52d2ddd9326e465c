/*
 * Tests the HexFile library with xUnit. Each test works in its own temporary directory, and paths
 * inside it come from At. XorFile is checked for byte inversion. Zip and UnZip are checked by a
 * round trip that compares sorted relative file lists and contents, by error text on missing
 * inputs, and by a hand-built package.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZenbeRo;

public class HexFileTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets a fresh directory.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("hexfile").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    private string At(string name) => Path.Combine(dir, name);

    [Fact]
    public void XorFileInvertsEveryByteAndRestoresOnSecondRun()
    {
        byte[] original = { 0, 1, 0x7F, 0xAA, 255 };
        File.WriteAllBytes(At("in"), original);

        Assert.True(HexFile.XorFile(At("in"), At("x")));
        // Each byte becomes 255 minus itself: 0 becomes 255 and 0x7F becomes 0x80, so a second run
        // restores the input.
        Assert.Equal(new byte[] { 255, 254, 0x80, 0x55, 0 }, File.ReadAllBytes(At("x")));
        Assert.True(HexFile.XorFile(At("x"), At("back")));
        Assert.Equal(original, File.ReadAllBytes(At("back")));

        // A missing input gives false instead of an exception.
        Assert.False(HexFile.XorFile(At("missing"), At("y")));
    }

    private void AssertRoundTrip(string target)
    {
        Assert.True(HexFile.Zip(At("pkg"), At("in")), HexFile.Error);
        Assert.True(HexFile.UnZip(At("pkg"), target), HexFile.Error);
        string source = At("in");
        // Sorting makes the comparison independent of enumeration order, and GetFiles lists files
        // only, so empty folders are not compared.
        string[] RelativeFiles(string root) => Directory.GetFiles(root, "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(root, f)).Order().ToArray();
        string[] files = RelativeFiles(source);
        Assert.Equal(files, RelativeFiles(target));
        foreach (string f in files)
            Assert.Equal(File.ReadAllBytes(Path.Combine(source, f)), File.ReadAllBytes(Path.Combine(target, f)));
    }

    [Fact]
    public void ZipThenUnZipRestoresNestedTreeOverOldFiles()
    {
        Directory.CreateDirectory(At("in/sub"));
        File.WriteAllText(At("in/a.txt"), "alpha");
        // The values are i*7 cut to a byte, giving 20000 varied bytes.
        File.WriteAllBytes(At("in/sub/b.bin"), Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray());
        File.WriteAllBytes(At("in/sub/empty"), new byte[0]);
        // The stale larger package and the longer old a.txt make the round trip fail unless both
        // are fully overwritten.
        File.WriteAllBytes(At("pkg"), new byte[50000]);
        Directory.CreateDirectory(At("out"));
        File.WriteAllText(At("out/a.txt"), "an older and longer a.txt");

        AssertRoundTrip(At("out"));
    }

    [Fact]
    public void ZipThenUnZipOfOneFileFolderIntoMissingFolder()
    {
        Directory.CreateDirectory(At("in"));
        File.WriteAllText(At("in/only.txt"), "single");

        // The target and its parent do not exist yet.
        AssertRoundTrip(At("new/out"));
    }

    [Fact]
    public void MissingFolderOrPackageFailsWithError()
    {
        Assert.False(HexFile.Zip(At("pkg"), At("missing")));
        Assert.Equal("目标文件夹丢失！", HexFile.Error);
        Assert.False(HexFile.UnZip(At("missing.pkg"), At("out")));
        Assert.Equal("目标包不存在！", HexFile.Error);
    }

    [Fact]
    public void UnZipSkipsEntryOutsideFolderOrUnwritableAndKeepsNextAligned()
    {
        string sep = Path.DirectorySeparatorChar.ToString();
        // The index is "name,size" pairs joined by '|', UTF-8 then Base64. The data follows it in
        // the same order, so "BAD" is the outside entry's 3 bytes.
        string index = Convert.ToBase64String(Encoding.UTF8.GetBytes($"..{sep}outside.txt,3|inside.txt,2"));
        // The index length is written in decimal and left-padded with NUL chars to 10 characters.
        byte[] package = Encoding.ASCII.GetBytes(index.Length.ToString().PadLeft(10, '\0') + index + "BADok");
        File.WriteAllBytes(At("pkg"), package);

        Assert.True(HexFile.UnZip(At("pkg"), At("out")));
        Assert.False(File.Exists(At("outside.txt")));
        Assert.Equal("ok", File.ReadAllText(At("out/inside.txt")));

        Directory.CreateDirectory(At("in/sub"));
        File.WriteAllText(At("in/a.txt"), "AAA");
        File.WriteAllText(At("in/sub/b.txt"), "bb");
        // A folder named a.txt blocks that file, so UnZip returns false, but later entries are
        // still written.
        Directory.CreateDirectory(At("out/a.txt"));
        Assert.True(HexFile.Zip(At("pkg"), At("in")), HexFile.Error);
        Assert.False(HexFile.UnZip(At("pkg"), At("out")));
        Assert.Equal("bb", File.ReadAllText(At("out/sub/b.txt")));
    }
}
