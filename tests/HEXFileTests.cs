/*
 * Tests HEXFile on Intel HEX text written as Green_10.hex into a new temp folder. Read checks that
 * readHEXData returns the text's length. The tests then check validation codes and the rows
 * importP24HexFile builds in progData.
 */
using System.IO;
using Xunit;

namespace obberio.Tests
{
    public class HEXFileTests
    {
        private static HEXFile Read(string hex)
        {
            string dir = Samples.NewFolder();
            File.WriteAllText(Path.Combine(dir, "Green_10.hex"), hex);
            HEXFile file = new HEXFile(dir);
            Assert.Equal(hex.Length, file.readHEXData());
            return file;
        }

        [Fact]
        public void ReadsValidatesAndConvertsToRows()
        {
            HEXFile file = Read(Samples.Hex);
            Assert.Equal(1, file.validateHexFile());
            Assert.Equal(0, file.importP24HexFile());

            string[] rows = file.progData.Split(new[] { "\r\n" }, System.StringSplitOptions.None);
            // Rows come in blocks of sixteen, each covering 0x100 addresses: rows 0–15 for
            // 0x000000 and rows 16–31 for 0x000400. Unwritten bytes show as FF FF FF 00. For
            // example, the 8-byte record at 0x0410 fills the first half of row 17.
            Assert.Equal(33, rows.Length);
            Assert.Equal(33, file.getProgDataLineNum());
            Assert.Equal("000000 00 02 04 00 00 00 00 00 FF FF FF 00 FF FF FF 00 ", rows[0]);
            Assert.Equal("000010 FF FF FF 00 FF FF FF 00 FF FF FF 00 FF FF FF 00 ", rows[1]);
            Assert.Equal(Samples.Row400, rows[16]);
            Assert.Equal("000410 01 00 40 00 FF FF 37 00 FF FF FF 00 FF FF FF 00 ", rows[17]);
            Assert.Equal("0004F0 FF FF FF 00 FF FF FF 00 FF FF FF 00 FF FF FF 00 ", rows[31]);

            // a record that crosses into the next row, and a record whose last byte is not a phantom byte
            file = Read(":020000040000FA\r\n:0704FC0001020300040506E4\r\n:03050400070809DC\r\n:00000001FF\r\n");
            Assert.Equal(0, file.importP24HexFile());
            rows = file.progData.Split(new[] { "\r\n" }, System.StringSplitOptions.None);
            // The 7-byte record at 0x04FC puts 01 02 03 00 at the end of row 0x4F0 and 04 05 06 at
            // 0x500. The record at 0x504 supplies 07 08 09. In both cases the fourth byte is still
            // printed as 00.
            Assert.Equal("0004F0 FF FF FF 00 FF FF FF 00 FF FF FF 00 01 02 03 00 ", rows[15]);
            Assert.Equal("000500 04 05 06 00 07 08 09 00 FF FF FF 00 FF FF FF 00 ", rows[16]);
        }

        [Fact]
        public void ReportsMissingFileBadChecksumAndBadLine()
        {
            HEXFile missing = new HEXFile(Samples.NewFolder());
            // A missing file gives -1 from both readHEXData and validateHexFile.
            Assert.Equal(-1, missing.readHEXData());
            Assert.Equal(-1, missing.validateHexFile());

            // Changing the second record's checksum from F2 to F3 gives -3, and a leading line
            // that is not a record gives -4.
            Assert.Equal(-3, Read(Samples.Hex.Replace("F2\r\n", "F3\r\n")).validateHexFile());
            Assert.Equal(-4, Read("garbage\r\n" + Samples.Hex).validateHexFile());
        }
    }
}
