/*
 * Holds one board's tiles and applies the matching rules, with at most one pending selection. A
 * tile can be picked only while exposed: no tile on a higher layer overlaps it, and it is open on
 * its left or its right within its own layer. SelectTile removes two exposed tiles with equal
 * FaceId as a pair. GetHintPair, Shuffle and RestoreSelection read or reset the same tile list and
 * selection.
 */
namespace Mahjong.Gameplay;

public sealed class MahjongBoard(IEnumerable<MahjongTile> tiles)
{
    private readonly List<MahjongTile> _tiles = tiles.ToList();

    public IReadOnlyList<MahjongTile> Tiles => _tiles;

    public int? SelectedTileId { get; private set; }

    /// <summary>
    /// Integer division, so an odd count rounds down: 7 tiles left gives 3.
    /// </summary>
    public int MatchesRemaining => _tiles.Count(tile => !tile.IsRemoved) / 2;

    public bool IsWon => _tiles.All(tile => tile.IsRemoved);

    public BoardSelectionResult SelectTile(int tileId)
    {
        var selectedTile = _tiles.FirstOrDefault(candidate => candidate.Id == tileId);
        // An ignored click leaves the current selection untouched.
        if (selectedTile is null || selectedTile.IsRemoved || !IsExposed(selectedTile.Id))
        {
            return new BoardSelectionResult(BoardSelectionAction.Ignored);
        }

        if (SelectedTileId is null)
        {
            SelectedTileId = selectedTile.Id;
            return new BoardSelectionResult(BoardSelectionAction.Selected, selectedTile.Id);
        }

        if (SelectedTileId == selectedTile.Id)
        {
            SelectedTileId = null;
            return new BoardSelectionResult(BoardSelectionAction.Deselected, selectedTile.Id);
        }

        var previouslySelected = _tiles.First(candidate => candidate.Id == SelectedTileId.Value);
        // The earlier tile is checked again because RestoreSelection can set a selection without
        // testing exposure.
        if (previouslySelected.FaceId == selectedTile.FaceId && IsExposed(previouslySelected.Id))
        {
            previouslySelected.IsRemoved = true;
            selectedTile.IsRemoved = true;
            SelectedTileId = null;
            return new BoardSelectionResult(BoardSelectionAction.Matched, previouslySelected.Id, selectedTile.Id);
        }

        // On differing faces the new tile becomes the selection; the result lists the new id first
        // and the previous one second.
        SelectedTileId = selectedTile.Id;
        return new BoardSelectionResult(BoardSelectionAction.ChangedSelection, selectedTile.Id, previouslySelected.Id);
    }

    public bool IsExposed(int tileId)
    {
        var tile = _tiles.FirstOrDefault(candidate => candidate.Id == tileId);
        if (tile is null || tile.IsRemoved)
        {
            return false;
        }

        // A tile on a higher layer blocks this one when it lies within 0.62 in X and 0.48 in Y.
        // With grid steps of 0.78 and 0.62, a tile one column or one row away never counts.
        if (_tiles.Any(other => !other.IsRemoved && other.Layer > tile.Layer && Math.Abs(other.X - tile.X) < 0.62f && Math.Abs(other.Y - tile.Y) < 0.48f))
        {
            return false;
        }

        // A side neighbour sits on the same layer within 0.88 in X, about one 0.78 column step,
        // and within 0.54 in Y, less than one 0.62 row step.
        var hasLeftNeighbor = _tiles.Any(other =>
            !other.IsRemoved &&
            other.Layer == tile.Layer &&
            other.Id != tile.Id &&
            other.X < tile.X &&
            tile.X - other.X < 0.88f &&
            Math.Abs(other.Y - tile.Y) < 0.54f);

        var hasRightNeighbor = _tiles.Any(other =>
            !other.IsRemoved &&
            other.Layer == tile.Layer &&
            other.Id != tile.Id &&
            other.X > tile.X &&
            other.X - tile.X < 0.88f &&
            Math.Abs(other.Y - tile.Y) < 0.54f);

        // A tile with neighbours on both sides is blocked; in a row of three, only the middle one
        // is.
        return !hasLeftNeighbor || !hasRightNeighbor;
    }

    public int[] GetHintPair()
    {
        // The ordering makes hints deterministic: lowest layer first, then top row, then leftmost.
        var available = _tiles
            .Where(tile => !tile.IsRemoved && IsExposed(tile.Id))
            .OrderBy(tile => tile.Layer)
            .ThenBy(tile => tile.Y)
            .ThenBy(tile => tile.X)
            .ToArray();

        for (var first = 0; first < available.Length; first++)
        {
            for (var second = first + 1; second < available.Length; second++)
            {
                if (available[first].FaceId == available[second].FaceId)
                {
                    return [available[first].Id, available[second].Id];
                }
            }
        }

        // An empty array means no playable pair; MahjongLevelFactory tests for length 2.
        return [];
    }

    public void Shuffle(Random random)
    {
        // Only the faces of remaining tiles are permuted, and positions stay fixed, so each face
        // keeps its count.
        var active = _tiles.Where(tile => !tile.IsRemoved).ToList();
        var faces = active.Select(tile => tile.FaceId).ToList();
        ShuffleList(faces, random);

        for (var index = 0; index < active.Count; index++)
        {
            active[index].FaceId = faces[index];
        }

        // The selection is cleared because the selected tile's face may have changed.
        SelectedTileId = null;
    }

    public void RestoreSelection(int? selectedTileId)
    {
        if (selectedTileId is null)
        {
            SelectedTileId = null;
            return;
        }

        var tile = _tiles.FirstOrDefault(candidate => candidate.Id == selectedTileId.Value);
        // An unknown or removed id gives no selection; exposure is not checked here.
        SelectedTileId = tile is { IsRemoved: false } ? tile.Id : null;
    }

    private static void ShuffleList<T>(IList<T> items, Random random)
    {
        // Fisher–Yates shuffle: each position swaps with a random index at or below it.
        for (var index = items.Count - 1; index > 0; index--)
        {
            var swapIndex = random.Next(index + 1);
            (items[index], items[swapIndex]) = (items[swapIndex], items[index]);
        }
    }
}
