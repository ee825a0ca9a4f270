/*
 * Records one possible action: the acting unit, the unit it targets and the ability it would use.
 * The values are set once in the constructor and exposed read-only, though subclasses can reach
 * the protected fields.
 */
namespace LOL.RenderEngine
{
    public class UnitToUnitActionInformation
    {
        public Unit TargetUnit
        {
            get
            {
                return _targetUnit;
            }
        }
        protected Unit _targetUnit          = null;

        public Unit ActingUnit
        {
            get
            {
                return _actingUnit;
            }
        }
        protected Unit _actingUnit        = null;

        public Ability AbilityBeingUsed
        {
            get
            {
                return _abilityBeingUsed;
            }
        }
        protected Ability _abilityBeingUsed = null;

        /// <summary>
        /// Parameter order is target, then actor, which the action-map builders follow when they
        /// create entries.
        /// </summary>
        public UnitToUnitActionInformation(Unit targetUnit, Unit actingUnit, Ability abilityBeingUsed)
        {
            _targetUnit        = targetUnit;
            _actingUnit      = actingUnit;
            _abilityBeingUsed = abilityBeingUsed;
        }
    }
}
