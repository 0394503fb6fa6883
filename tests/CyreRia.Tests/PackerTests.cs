/*
 * Checks that FileCompression packs a folder and a loose file into one archive and unpacks both
 * back to the same tree, byte for byte. It also counts how often the progress callback fires.
 */
using System;
using System.IO;
using Xunit;

namespace Belvotra.IxveLin.Update.Tests
{
    public class PackerTests
    {
        [Fact]
        public void PackedFolderAndFileUnpackToSameTree()
        {
            string root = Path.Combine(Path.GetTempPath(), "cyreria-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "pkg", "sub"));
            File.WriteAllText(Path.Combine(root, "pkg", "a.txt"), "A");
            // Bytes 0 and 255 check that binary content comes back unchanged and not only text.
            File.WriteAllBytes(Path.Combine(root, "pkg", "sub", "b.bin"), new byte[] { 0, 1, 2, 255 });
            File.WriteAllText(Path.Combine(root, "c.txt"), "C");
            string[] files = { Path.Combine(root, "pkg"), Path.Combine(root, "c.txt") };
            int progress = 0;

            // The callback fires once per entry of files, not once per file on disk: the pkg
            // folder plus c.txt give 2, though three files are packed.
            FileCompression.ZipFile(files, Path.Combine(root, "CyreRiaFile_zip.bmp"), () => progress++);
            FileCompression.UnZipFile(Path.Combine(root, "CyreRiaFile_zip.bmp"), Path.Combine(root, "out"));

            Assert.Equal(2, progress);
            Assert.Equal("A", File.ReadAllText(Path.Combine(root, "out", "pkg", "a.txt")));
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(Path.Combine(root, "out", "pkg", "sub", "b.bin")));
            Assert.Equal("C", File.ReadAllText(Path.Combine(root, "out", "c.txt")));
        }
    }
}
