/*
 * Reads an Intel HEX file from a temp folder, checks record checksums, and turns data records into
 * a text dump of 256-byte rows. readHEXData fills hexData and hexLineData, which validateHexFile
 * and importP24HexFile then read; import does not run the checks itself. Import resolves absolute
 * addresses, sorts records, lays each row over a blank pattern, and appends non-blank rows to
 * progData as 16 lines of 16 bytes, each led by a six-digit hex address.
 */
using System;
using System.IO;
using System.Globalization;

namespace obberio
{
    public class HEXFile
    {
        private const uint maxpacketsize = 261;

        private const Int32 LOWER_WORD_MASK = 0x0000ffff;
        /// <summary>
        /// Keeps bits 8–23, mapping an address to its 256-byte row start; for example 0x012345
        /// gives 0x012300.
        /// </summary>
        private const Int32 ROW_START_MASK = 0x00ffff00;
        /// <summary>
        /// Bits 16–24, shifted down to a 0–511 value that importP24HexFile uses to skip records
        /// above 253.
        /// </summary>
        private const Int32 UPPER_BYTE_MASK = 0x01ff0000;
        private const Int32 LOWER_BYTE_MASK = 0x000000ff;
        private const uint FLASH_START = 0x00000000;
        private const uint FLASH_END = 0x02000000;
        private const uint MODE = 0x01;
        private const uint TYPE = 0x0A;

        private const string hexFileName = "Green_10.hex";

        public string hexData;
        public string progData;
        public string[] hexLineData;
        public string[] progLineData;

        //------------------------------------------------------
        public string tempPath = "";
  
        public HEXFile(string tmpdir)
        {
            this.tempPath = tmpdir;
        }
        
        //------------------------------------------------------
        public int validateHexFile()
        {
            // Returns -1 when nothing has been read, -3 on a checksum mismatch, -4 for a line led
            // by anything but ':' or whitespace, and 1 otherwise.
            if (this.hexData == null)
            {
                return (-1);
            }

            foreach (string rline in this.hexLineData)
            {
                int dataType = 0;
                char lead;
                // Empty lines are treated like whitespace-led lines and skipped.
                if (rline == "")
                    lead = ' ';
                else
                    lead = rline[0];
                switch (lead)
                {
                    case '\r':
                    case '\n':
                    case '\t':
                    case ' ':
                        break;
                    case ':':
                        dataType = int.Parse(rline.Substring(7, 2), NumberStyles.HexNumber);
                        int len = int.Parse(rline.Substring(1, 2), NumberStyles.HexNumber);
                        int chksm = 0;
                        // Sums len+5 bytes: count, two address bytes, type, len data bytes and
                        // checksum; a valid record sums to 0 mod 256, as in :00000001FF where
                        // 0x01+0xFF = 0x100.
                        for (int l2 = 0; l2 <= (len + 4); l2++)
                        {
                            chksm += int.Parse(rline.Substring(2 * l2 + 1, 2), NumberStyles.HexNumber);
                        }
                        if ((chksm & LOWER_BYTE_MASK) != 0)
                            return (-3);
                        break;
                    default:
                        return (-4);

                }
                // Type 1 is the end-of-file record, so lines after it are not examined.
                if (dataType == 1)
                    break;
            }
            return (1);
        }

        //----------------------------------------
        public int importP24HexFile()
        {
            // Parses hexData into sorted absolute-address records, walks them row by row and
            // rebuilds progData and progLineData; malformed hex surfaces as exceptions from
            // int.Parse or Substring.
            long extended_address = 0;
            byte hexDatLen = 0;
            long hexAddress = 0, row_start = 0;
            byte recordType = 0;
            string hexSt;

            //行データバッファ
            byte[] rowdata = new byte[256];

            int byteIndex;
            string CurLine = "";

            // Holds bytes that run past the current row's end until the next row starts.
            byte[] spilldata = new byte[16];
            byte spillsize = 0;

            progData = "";

            string[] splitter = new string[] { "\r\n" };
            // Drops the final two-character line break so Split yields no trailing empty record.
            string[] data = this.hexData.Substring(0, this.hexData.Length - 2).Split(splitter, StringSplitOptions.None);
            // Lines that are not data records leave a default entry with address 0 and datlen 0,
            // which sorts first and writes no bytes.
            HEXDATA[] records = new HEXDATA[data.Length];

            int i;
            for (i = 0; i < data.Length; i++)
            {
                hexDatLen = (byte)int.Parse(data[i].Substring(1, 2), NumberStyles.HexNumber);
                hexAddress = int.Parse(data[i].Substring(3, 4), NumberStyles.HexNumber) & LOWER_WORD_MASK;
                recordType = (byte)int.Parse(data[i].Substring(7, 2), NumberStyles.HexNumber);
                hexSt = data[i].Substring(9, (hexDatLen * 2));
                switch (recordType)
                {
                    case 4: // Extended Linear Address Record
                        // The record's two data bytes become the upper 16 bits of later
                        // data-record addresses.
                        extended_address = (int.Parse(data[i].Substring(9, 4), NumberStyles.HexNumber) & LOWER_WORD_MASK);
                        break;
                    case 0: // data record
                        // For example extended address 0x0001 and offset 0x2340 give 0x012340.
                        records[i].address = ((extended_address * 65536) + (hexAddress & LOWER_WORD_MASK));
                        records[i].data = data[i].Substring(9, (hexDatLen * 2));
                        records[i].datlen = hexDatLen;
                        break;
                    default:
                        continue;
                }
            }
            // Sorting by address lets rows be filled and emitted in one forward pass.
            quickSortHex(records, 0, records.Length - 1);
            // Blank row pattern: FF FF FF 00 repeated; each new row is reset to it.
            for (byteIndex = 0x0; byteIndex <= LOWER_BYTE_MASK; byteIndex++)
            {
                if (((byteIndex + 1) % 4) == 0)
                    rowdata[byteIndex] = 0x00;
                else
                    rowdata[byteIndex] = 0xFF;
            }
            // 最初の行アドレス0x100アラインをデフォルトとする
            row_start = (records[0].address & ROW_START_MASK);
            //先頭行IDLEを判定し、IDLEであれば、全出力データを捨てる
            bool all_idle = true;
            i = 0;
            while (i < records.Length)
            {
                long upper_byte = (records[i].address & UPPER_BYTE_MASK) / (65536);
                // Records whose bits 16–24 exceed 253 are ignored entirely.
                if (upper_byte >= 0 && upper_byte <= 253)
                {
                    // A record starting 256 or more bytes past row_start closes the current row,
                    // which is printed only if some byte broke the blank pattern.
                    if ((records[i].address - row_start) > LOWER_BYTE_MASK)
                    {
                        long line_address = row_start;
                        int index = 0;
                        if (!all_idle)
                        {
                            while (index < 0x100)
                            {
                                if ((index % 16) == 0)
                                {
                                    CurLine = dec2Hex(line_address, 6) + " ";
                                }
                                CurLine = CurLine + dec2Hex(rowdata[index], 2) + " ";
                                line_address++;
                                index++;
                                if (((index % 16) == 0) && (index != 0x00))
                                {
                                    this.progData = this.progData + CurLine + "\r\n";
                                }
                            }
                            all_idle = true;
                        }
                        // The new row starts at the 256-byte boundary holding this record, and
                        // spilled bytes fill its first positions.
                        row_start = (records[i].address & ROW_START_MASK);
                        index = 0;
                        while (index <= LOWER_BYTE_MASK)
                        {
							if (((index + 1) % 4) == 0)
							{
								rowdata[index] = 0x00;
							}
							else
							{
								rowdata[index] = 0xFF;
							}
							++index;
						}
                        index = 0;
                        while (index < spillsize)
                        {
                            rowdata[index] = spilldata[index];
                            if (((index + 1) % 4 != 0) && (spilldata[index] != 0xFF))
                                all_idle = false;
                            index++;
                        }
                        spillsize = 0;
                    }
                    // A record running past the row end keeps only what fits; address 0x1F8 with
                    // 16 bytes gives spillsize 248+16-256 = 8, so 8 bytes stay and the last 8 are
                    // saved.
                    if (((records[i].address + records[i].datlen) - row_start) > LOWER_BYTE_MASK)
                    {
                        spillsize = (byte)((records[i].address & LOWER_BYTE_MASK) + records[i].datlen - 256);
                        records[i].datlen = records[i].datlen - spillsize;
                        int index = 0;
                        while (index < spillsize)
                        {
                            spilldata[index] = (byte)int.Parse(records[i].data.Substring((index * 2) + (records[i].datlen * 2), 2), NumberStyles.HexNumber);
                            index++;
                        }
                    }
                    byteIndex = (int)(records[i].address & LOWER_BYTE_MASK);
                    int dataIndex = 0;
                    while (dataIndex < records[i].datlen)
                    {
                        rowdata[byteIndex] = (byte)int.Parse(records[i].data.Substring(dataIndex * 2, 2), NumberStyles.HexNumber);
                        byteIndex++;
                        // Every fourth byte of the record's data is ignored here; any other byte
                        // that is not 0xFF marks the row as holding data.
                        if ((((dataIndex + 1) % 4) != 0) && (int.Parse(records[i].data.Substring(dataIndex * 2, 2), NumberStyles.HexNumber) != 0xFF))
                            all_idle = false;
                        dataIndex++;
                    }
                }
                i++;
            }
            // 最終データをプログラム部へ追加
            long address = row_start;
            byteIndex = 0;
            // The last row is flushed after the loop under the same blank check.
            if (!all_idle)
            {
                while (byteIndex < 0x100)
                {
                    if ((byteIndex % 16) == 0)
                    {
                        CurLine = dec2Hex(address, 6) + " ";
                    }
                    CurLine = CurLine + dec2Hex(rowdata[byteIndex], 2) + " ";
                    address++;
                    byteIndex++;
                    if (((byteIndex % 16) == 0 )&& (byteIndex != 0x00))
                    {
                        this.progData = this.progData + CurLine + "\r\n";
                    }
                }
            }
            // Entries keep a trailing '\r', and when progData is not empty the last entry is empty
            // because it ends in \r\n.
            this.progLineData = this.progData.Split('\n');
            return 0;
        }

        //------------------------------------------------------
        public void quickSortHex(HEXDATA[] hexArray, long inLow, long inHi)
        {
            // In-place quicksort by address over the inclusive range inLow..inHi, pivoting on the
            // middle element and swapping whole structs.
            long pivot;
            HEXDATA tempItem;
            long loHold = inLow;
            long hiHold = inHi;

            pivot = hexArray[(inLow + inHi) / 2].address;
            while (loHold <= hiHold)
            {
                while ((hexArray[loHold].address < pivot) && (loHold < inHi))
                    ++loHold;
                while (pivot < hexArray[hiHold].address && hiHold > inLow)
                    --hiHold;

                if (loHold <= hiHold)
                {
                    tempItem = hexArray[loHold];
                    hexArray[loHold] = hexArray[hiHold];
                    hexArray[hiHold] = tempItem;
                    ++loHold;
                    --hiHold;
                }
            }
            if (inLow < hiHold)
            {
                this.quickSortHex(hexArray, inLow, hiHold);

            }
            if (loHold < inHi)
            {
                this.quickSortHex(hexArray, loHold, inHi);
            }
        }

        //------------------------------------------------------
        private string dec2Hex(long integer, long width)
        {
            string dec2hex;
            int length = (int)width;

            // Formats the low 32 bits as uppercase hex, then keeps the last width digits or
            // left-pads with zeros: (0x1F8, 6) gives 0001F8 and (0x1234567, 6) gives 234567.
            dec2hex = (((int)integer)).ToString("X");
            if (dec2hex.Length > length)
            {
                return dec2hex.Substring(dec2hex.Length - length,length);
            }
            while (dec2hex.Length != length)
            {
                dec2hex = "0" + dec2hex;
            }
            return dec2hex;
        }
        
        //----------------------------------------------------------
        public int readHEXData()
        {
            // Loads the whole file at tempPath\Green_10.hex and returns its length in characters,
            // or -1 after writing the exception to the console, leaving hexData null.
            this.hexData = null;
            StreamReader stmHexDataFile = null;

            string filename = this.tempPath + "\\" + hexFileName;

            try
            {
                stmHexDataFile = new StreamReader(filename);
                this.hexData = stmHexDataFile.ReadToEnd();
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
                if (stmHexDataFile != null)
                    stmHexDataFile.Close();
                return (-1);
            }
            finally
            {
                if (stmHexDataFile != null)
                    stmHexDataFile.Close();

            }
            this.hexLineData = this.hexData.Split('\n');
            return (this.hexData.Length);
        }

  
        //------------------------------------------------------
        // プログラム中の総行数を返す (改行文字の総数　＋１)

        public int getProgDataLineNum()
        {
            // Returns -1 before any import; a non-empty dump counts the empty piece after the
            // final \r\n, so one 16-line row gives 17.
            if (this.progData == null)
            {
                return (-1);
            }
            return (this.progData.Split('\n').Length);
        }

    }
}
