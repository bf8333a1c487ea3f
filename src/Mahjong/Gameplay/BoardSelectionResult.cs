/*
 * Result of one tile click: the action taken and up to two tile ids, zero when unused.
 */
namespace Mahjong.Gameplay;

public enum BoardSelectionAction
{
    Ignored,
    Selected,
    Deselected,
    ChangedSelection,
    Matched
}

public readonly record struct BoardSelectionResult(
    BoardSelectionAction Action,
    int FirstTileId = 0,
    int SecondTileId = 0);
