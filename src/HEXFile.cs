using System;
using System.IO;
using System.Globalization;

namespace obberio
{
    public class HEXFile
    {
        private const uint maxpacketsize = 261;

        private const Int32 LOWER_WORD_MASK = 0x0000ffff;
        private const Int32 ROW_START_MASK = 0x00ffff00;
        private const Int32 UPPER_BYTE_MASK2 = 0x01ff0000;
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
            if (this.hexData == null)
            {
                return (-1);
            }

            foreach (string rline in this.hexLineData)
            {
                int dataType = 0;
                char lead;
                if (rline == "")
                    lead = ' ';
                else
                    lead = rline.Substring(0, 1)[0];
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
                if (dataType == 1)
                    break;
            }
            return (1);
        }

        //----------------------------------------
        public int importP24HexFile()
        {
            long row_address = 0;
            byte hexDatLen = 0;
            long hexAddress = 0, temp = 0; ;
            byte hexRecord = 0;
            string hexSt;

            //行データバッファ
            byte[] rowdata = new byte[256];

            int TripleByteCount;
            string CurLine = "";

            byte[] dummydata = new byte[16];
            byte dummysize = 0;
            int dummyqty = 0;

            progData = "";

            string[] splitter = new string[] { "\r\n" };
            string[] data = this.hexData.Substring(0, this.hexData.Length - 2).Split(splitter, StringSplitOptions.None);
            HEXDATA[] hexdata = new HEXDATA[data.Length];

            int i;
            for (i = 0; i < data.Length; i++)
            {
                hexDatLen = (byte)int.Parse(data[i].Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
                hexAddress = int.Parse(data[i].Substring(3, 4), NumberStyles.HexNumber) & LOWER_WORD_MASK;
                hexRecord = (byte)int.Parse(data[i].Substring(7, 2), NumberStyles.HexNumber);
                hexSt = data[i].Substring(9, (hexDatLen * 2));
                switch (hexRecord)
                {
                    case 4: // Extended Linear Address Record
                        row_address = ((long)int.Parse(data[i].Substring(9, 4), NumberStyles.HexNumber) & LOWER_WORD_MASK);
                        break;
                    case 0: // data record
                        hexdata[i].address = ((row_address * 65536) + (hexAddress & 0xFFFF));
                        hexdata[i].data = data[i].Substring(9, (hexDatLen * 2));
                        hexdata[i].datlen = (int)hexDatLen;
                        break;
                    default:
                        continue;
                }
            }
            quickSortHex(hexdata, 0, hexdata.Length - 1);
            for (TripleByteCount = 0x0; TripleByteCount <= LOWER_BYTE_MASK; TripleByteCount++)
            {
                if (((TripleByteCount + 1) % 4) == 0)
                    rowdata[TripleByteCount] = 0x00;
                else
                    rowdata[TripleByteCount] = 0xFF;
            }
            // 最初の行アドレス0x100アラインをデフォルトとする
            temp = (hexdata[0].address & ROW_START_MASK);
            //先頭行IDLEを判定し、IDLEであれば、全出力データを捨てる
            bool all_idle = true;
            i = 0;
            while (i < hexdata.Length)
            {
                long length_hlr = (hexdata[i].address & UPPER_BYTE_MASK2) / (65536);
                if (length_hlr >= 0 && length_hlr <= 253)
                {
                    if ((hexdata[i].address - temp) > 0xff)
                    {
                        long address2 = temp;
                        int index = 0;
                        if (!all_idle)
                        {
                            while (index < 0x100)
                            {
                                if ((index % 16) == 0)
                                {
                                    CurLine = dec2Hex(address2, 6) + " ";
                                }
                                CurLine = CurLine + dec2Hex(rowdata[index], 2) + " ";
                                address2++;
                                index++;
                                if (((index % 16) == 0) && (index != 0x00))
                                {
                                    this.progData = this.progData + CurLine + "\r\n";
                                }
                            }
                            all_idle = true;
                        }
                        temp = (hexdata[i].address & ROW_START_MASK);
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
                        while (index < dummysize)
                        {
                            rowdata[index] = dummydata[index];
                            if (((index + 1) % 4 != 0) && (dummydata[index] != 0xFF))
                                all_idle = false;
                            index++;
                        }
                        dummysize = 0;
                    }
                    if (((hexdata[i].address + hexdata[i].datlen) - temp) > 0xff)
                    {
                        dummysize = (byte)((hexdata[i].address & 0xFF) + hexdata[i].datlen - 256);
                        hexdata[i].datlen = hexdata[i].datlen - dummysize;
                        int index = 0;
                        while (index < dummysize)
                        {
                            dummydata[index] = (byte)int.Parse(hexdata[i].data.Substring((index * 2) + (hexdata[i].datlen * 2), 2), NumberStyles.HexNumber);
                            index++;
                        }
                    }
                    TripleByteCount = (int)(hexdata[i].address & LOWER_BYTE_MASK);
                    int datalength = 0;
                    while (datalength < hexdata[i].datlen)
                    {
                        rowdata[(int)TripleByteCount] = (byte)int.Parse(hexdata[i].data.Substring(datalength * 2, 2), NumberStyles.HexNumber);
                        TripleByteCount++;
                        if ((((datalength + 1) % 4) != 0) && (int.Parse(hexdata[i].data.Substring(datalength * 2, 2), NumberStyles.HexNumber) != 0xFF))
                            all_idle = false;
                        datalength++;
                    }
                }
                i++;
            }
            // 最終データをプログラム部へ追加
            long address = temp;
            TripleByteCount = 0;
            if (!all_idle)
            {
                while (TripleByteCount < 0x100)
                {
                    if ((TripleByteCount % 16) == 0)
                    {
                        CurLine = dec2Hex(address, 6) + " ";
                    }
                    CurLine = CurLine + dec2Hex(rowdata[TripleByteCount], 2) + " ";
                    address++;
                    TripleByteCount++;
                    if (((TripleByteCount % 16) == 0 )&& (TripleByteCount != 0x00))
                    {
                        this.progData = this.progData + CurLine + "\r\n";
                    }
                }
            }
            this.progLineData = this.progData.Split('\n');
            return 0;
        }

        //------------------------------------------------------
        public void quickSortHex(HEXDATA[] hexArray, long inLow, long inHi)
        {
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
            this.hexData = null;
            StreamReader stmHexDataFile = null;

            string filename = this.tempPath + "\\" + hexFileName;

            try
            {
                stmHexDataFile = new StreamReader(filename);
                this.hexData = stmHexDataFile.ReadToEnd();
            }
            catch (Exception ex01)
            {
                Console.Write(ex01.ToString());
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
            if (this.progData == null)
            {
                return (-1);
            }
            return (this.progData.Split('\n').Length);
        }

    }
}
