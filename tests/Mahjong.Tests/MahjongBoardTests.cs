/*
 * Tests selection, exposure, hints and shuffling on small single-row boards. Tiles 0.78 apart act
 * as neighbours, and wider gaps such as 3 or 5 leave tiles free.
 */
using Mahjong.Gameplay;

namespace Mahjong.Tests;

public sealed class MahjongBoardTests
{
    [Fact]
    public void SelectTile_SelectsDeselectsChangesAndMatches()
    {
        // Faces 7 and 8 each appear twice; tiles 1 and 2 are neighbours, but each still has a free
        // side.
        var board = new MahjongBoard([new(1, 7, 0f, 0f, 0), new(2, 8, 0.78f, 0f, 0), new(3, 7, 3f, 0f, 0), new(4, 8, 5f, 0f, 0)]);

        Assert.Equal(BoardSelectionAction.Selected, board.SelectTile(1).Action);
        Assert.Equal(BoardSelectionAction.Deselected, board.SelectTile(1).Action);
        Assert.Null(board.SelectedTileId);

        board.SelectTile(1);
        // Choosing a different face moves the selection; the result carries ids 2 and 1.
        Assert.Equal(new BoardSelectionResult(BoardSelectionAction.ChangedSelection, 2, 1), board.SelectTile(2));
        Assert.Equal(new BoardSelectionResult(BoardSelectionAction.Matched, 2, 4), board.SelectTile(4));
        // Tiles[1] and Tiles[3] are ids 2 and 4, the matched face-8 pair.
        Assert.True(board.Tiles[1].IsRemoved && board.Tiles[3].IsRemoved);
        Assert.Null(board.SelectedTileId);
        Assert.Equal(1, board.MatchesRemaining);

        // Clicking a removed tile is ignored.
        Assert.Equal(BoardSelectionAction.Ignored, board.SelectTile(2).Action);
        board.SelectTile(1);
        board.SelectTile(3);
        Assert.True(board.IsWon);
    }

    [Fact]
    public void IsExposed_IsFalseWhenCoveredOrFlankedAndSuchTilesCannotBeSelected()
    {
        // Sits on layer 1, offset so that it lies over tile 1.
        var cover = new MahjongTile(4, 9, 0.39f, 0.31f, 1);
        var board = new MahjongBoard([new(1, 5, 0f, 0f, 0), new(2, 6, 0.78f, 0f, 0), new(3, 5, 1.56f, 0f, 0), cover]);

        Assert.False(board.IsExposed(1));
        // Tile 2 is flanked by tiles 1 and 3.
        Assert.False(board.IsExposed(2));
        Assert.True(board.IsExposed(3));
        Assert.Equal(BoardSelectionAction.Ignored, board.SelectTile(2).Action);

        cover.IsRemoved = true;
        Assert.True(board.IsExposed(1));
        // Removing the cover frees tile 1, but tile 2 is still flanked on both sides.
        Assert.False(board.IsExposed(2));
        Assert.Equal(BoardSelectionAction.Selected, board.SelectTile(3).Action);
        Assert.Equal(BoardSelectionAction.Matched, board.SelectTile(1).Action);
        // Once its neighbours are matched away, tile 2 is free.
        Assert.True(board.IsExposed(2));
    }

    [Fact]
    public void GetHintPair_FindsAnExposedMatchAndNoneWhenOnlyBlockedTilesMatch()
    {
        var board = new MahjongBoard([new(1, 5, 0f, 0f, 0), new(2, 6, 0.78f, 0f, 0), new(3, 7, 1.56f, 0f, 0), new(4, 6, 4f, 0f, 0)]);
        // The only pair is face 6, and tile 2 of that pair is flanked, so no hint is given.
        Assert.Empty(board.GetHintPair());

        board.Tiles[0].FaceId = 7;
        // Giving tile 1 face 7 pairs it with tile 3, and both are free ends of the row.
        Assert.Equal([1, 3], board.GetHintPair());
    }

    [Fact]
    public void Shuffle_KeepsTheFacesOfActiveTilesAndClearsSelection()
    {
        // Twenty spaced-out tiles with faces 1,1,2,2,…,10,10.
        var tiles = Enumerable.Range(1, 20).Select(id => new MahjongTile(id, (id + 1) / 2, id * 2f, 0f, 0)).ToArray();
        var board = new MahjongBoard(tiles);
        tiles[0].IsRemoved = true;
        tiles[1].IsRemoved = true;
        board.SelectTile(3);

        // The fixed seed makes the shuffled order repeatable, so the NotEqual check below is
        // stable.
        board.Shuffle(new Random(3));

        Assert.Null(board.SelectedTileId);
        // Removed tiles keep their faces.
        Assert.Equal([1, 1], tiles.Take(2).Select(tile => tile.FaceId));
        // The live faces are a permutation of the originals: the same multiset but a different
        // order.
        Assert.Equal(Enumerable.Range(3, 18).Select(id => (id + 1) / 2), tiles.Skip(2).Select(tile => tile.FaceId).Order());
        Assert.NotEqual(Enumerable.Range(3, 18).Select(id => (id + 1) / 2), tiles.Skip(2).Select(tile => tile.FaceId));
    }
}
