/*
 * Tests the level factory: each of the first four levels deals every face exactly twice with at
 * least one playable pair, and tile positions repeat from level five.
 */
using Mahjong.Gameplay;

namespace Mahjong.Tests;

public sealed class MahjongLevelFactoryTests
{
    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    public void Create_DealsFacesInPairsWithAMoveOnEachLayout(int level)
    {
        var board = MahjongLevelFactory.Create(level, new Random(level));

        Assert.NotEmpty(board.Tiles);
        Assert.All(board.Tiles.GroupBy(tile => tile.FaceId), face => Assert.Equal(2, face.Count()));
        // A two-id hint proves the fresh deal has a legal move.
        Assert.Equal(2, board.GetHintPair().Length);
    }

    [Fact]
    public void Create_RepeatsTheLayoutsFromLevelFive()
    {
        var layouts = Enumerable.Range(1, 5)
            .Select(level => MahjongLevelFactory.Create(level, new Random(1)).Tiles.Select(tile => (tile.X, tile.Y, tile.Layer)).ToArray())
            .ToArray();

        // Only positions and layers are compared, not faces; level 5 reuses level 1's layout.
        Assert.Equal(layouts[0], layouts[4]);
        // The first four layouts are all different from one another.
        Assert.Equal(4, layouts.Take(4).Select(layout => string.Join(";", layout)).Distinct().Count());
    }
}
