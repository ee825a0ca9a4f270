namespace LOL.RenderEngine
{
    /// <summary>
    /// We will use this class to contain the possible actions that units can take against enemies.
    /// </summary>
    public class UnitToUnitActionMapBaseClass
    {
        /// <summary>
        /// Derived constructors must allocate this; cells without actions stay null.
        /// </summary>
        protected UnitToUnitActionList[,] _unitToUnitActionMap;

        public UnitToUnitActionList this[int x, int y]
        {
            get
            {
                return _unitToUnitActionMap[x, y];
            }
        }

        /// <summary>
        /// Protected so that only the concrete maps build instances.
        /// </summary>
        protected UnitToUnitActionMapBaseClass()
        {

        }
    }
}
