/*
 * Checks that one start of the shared test game loads at least two playable races and unit types,
 * named maps and campaigns.
 */
using System.Linq;
using Xunit;

public class ModInfoTests
{
    [Fact]
    public void StartUpLoadsTheRacesUnitTypesTerrainAndMapsTheDataNames()
    {
        TestGame.Start();

        Assert.True(Race.PlayableRaces.Count >= 2);
        Assert.True(UnitType.UnitTypes.Count >= 2);
        foreach (Race race in Race.PlayableRaces.Values)
        {
            // Skirmish setup looks up each race's City and Capitol terrain by its race ID plus
            // that suffix.
            Assert.True(TerrainSquareType.TerrainSquareTypes.ContainsKey(race.ID + "City"));
            Assert.True(TerrainSquareType.TerrainSquareTypes.ContainsKey(race.ID + "Capitol"));
        }
        Assert.NotEmpty(TestGame.ModInfo.Maps);
        Assert.All(TestGame.ModInfo.Maps, map => Assert.NotNull(map.Name));
        Assert.NotEmpty(TestGame.ModInfo.Campaigns);
    }
}
