/*
 * One quota entry: the target percent of placed lots for a category defName.
 */
namespace MapLotsFramework
{
    public class LotTagData
    {
        public int percent = 20;
        public int Limit = 20;
        public string LotCatDef;
    }
}
