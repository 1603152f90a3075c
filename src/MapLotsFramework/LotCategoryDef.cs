/*
 * Lot category: a lot belongs to it when any of its tags appears in LotTagsInGroup.
 */
using System.Collections.Generic;
using Verse;

namespace MapLotsFramework
{
    public class LotCategoryDef : Def
    {
        public List<string> LotTagsInGroup = new List<string>();
        public List<string> getLotTagsInGroup => LotTagsInGroup;
    }
}
