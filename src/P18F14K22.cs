/*
 * Value types: HEXDATA carries one parsed data record; PIC groups seven numeric fields.
 */
namespace obberio
{
    public struct HEXDATA
    {
        public long address;
        public int datlen;
        /// <summary>
        /// Two hex digits per byte, so its length is twice datlen.
        /// </summary>
        public string data;
    }
    public struct PIC
    {
        public byte BootCmd;
        public ushort BootDatLen;
        public uint BootAddr;
        public ushort BytesPerBlock;
        public byte BytesPerAddr;
        public ushort MaxRetrys;
        public ushort DeviceType;
    }
}
