/*
 * Holds a numeric id with Japanese and English names; Set assigns all three.
 */
namespace obberio
{
    public class nationName
    {
        public ushort nation_id;
        public string name_jp;
        public string name_en;
        public void Set(ushort nid, string sjp, string sen)
        {
            nation_id = nid;
            name_jp = sjp;
            name_en = sen;
        }
    }
}
