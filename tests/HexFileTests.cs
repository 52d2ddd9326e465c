using System;
using System.IO;
using Xunit;
using ZenbeRo;

public class HexFileTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("hexfile").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    private string At(string name) => Path.Combine(dir, name);

    [Fact]
    public void XorFileInvertsEveryByteAndRestoresOnSecondRun()
    {
        byte[] original = { 0, 1, 0x7F, 0xAA, 255 };
        File.WriteAllBytes(At("in"), original);

        Assert.True(HexFile.XorFile(At("in"), At("x")));
        Assert.Equal(new byte[] { 255, 254, 0x80, 0x55, 0 }, File.ReadAllBytes(At("x")));
        Assert.True(HexFile.XorFile(At("x"), At("back")));
        Assert.Equal(original, File.ReadAllBytes(At("back")));

        Assert.False(HexFile.XorFile(At("missing"), At("y")));
    }
}
