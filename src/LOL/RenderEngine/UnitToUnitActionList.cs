/*
 * Read-only wrapper over an array of actions. The array is stored, not copied, so later changes to
 * it show through, and the indexer throws outside 0 to ActionCount - 1.
 */
namespace LOL.RenderEngine
{
    public class UnitToUnitActionList
    {
        protected UnitToUnitActionInformation[] _unitToUnitActionList;

        public UnitToUnitActionInformation this[int x]
        {
            get
            {
                return _unitToUnitActionList[x];
            }
        }

        public int ActionCount
        {
            get
            {
                return _unitToUnitActionList.Length;
            }
        }

        public UnitToUnitActionList(UnitToUnitActionInformation[] unitToUnitActionList)
        {
            _unitToUnitActionList = unitToUnitActionList;
        }
    }
}
