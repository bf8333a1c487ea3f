/*
 * Builds the board for a level number. It picks one of four fixed layouts by cycling the level and
 * gives the placements faces so that each chosen face appears exactly twice. Tiles get ids
 * counting up from 1. It then reshuffles faces up to 64 times until at least one exposed matching
 * pair exists, and returns the last board even if none was found.
 */
namespace Mahjong.Gameplay;

public static class MahjongLevelFactory
{
    private readonly record struct TilePlacement(float X, float Y, int Layer);
    /// <summary>
    /// Faces come from ids 1 to 63, so a layout may hold at most 126 tiles and needs an even count,
    /// as faceIds must have one entry per placement; every layout here has 32.
    /// </summary>
    private const int ArtworkPoolSize = 63;

    public static MahjongBoard Create(int level, Random random)
    {
        var placements = GetLayout(level).ToArray();
        var faceIds = CreateFaceIds(placements.Length, random);
        var tiles = placements
            .Select((placement, index) => new MahjongTile(index + 1, faceIds[index], placement.X, placement.Y, placement.Layer))
            .ToArray();

        var board = new MahjongBoard(tiles);
        for (var attempt = 0; attempt < 64; attempt++)
        {
            if (board.GetHintPair().Length == 2)
            {
                return board;
            }

            board.Shuffle(random);
        }

        return board;
    }

    private static IEnumerable<TilePlacement> GetLayout(int level)
    {
        // Level 1 gives Oasis, 2 Temple, 3 TwinCourts, 4 Crown, and 5 Oasis again. For level 0 or
        // below, C# remainder is negative, which falls to Crown.
        return ((level - 1) % 4) switch
        {
            0 => BuildOasisLayout(),
            1 => BuildTempleLayout(),
            2 => BuildTwinCourtsLayout(),
            _ => BuildCrownLayout()
        };
    }

    private static List<int> CreateFaceIds(int tileCount, Random random)
    {
        var pairCount = tileCount / 2;
        // Random ordering picks pairCount distinct faces, each doubled: 32 tiles give 16 faces and
        // 32 ids.
        var faces = Enumerable.Range(1, ArtworkPoolSize)
            .OrderBy(_ => random.Next())
            .Take(pairCount)
            .ToArray()
            .SelectMany(faceId => new[] { faceId, faceId })
            .ToList();

        // The second shuffle spreads each face's two copies across the layout.
        Shuffle(faces, random);
        return faces;
    }

    private static TilePlacement[] BuildOasisLayout()
    {
        var placements = new List<TilePlacement>();
        // A 6 by 4 base with a 4 by 2 layer on top makes 32 tiles.
        AddGrid(placements, 1.7f, 3.15f, 6, 4, 0);
        AddGrid(placements, 2.48f, 3.77f, 4, 2, 1);
        return placements.ToArray();
    }

    private static TilePlacement[] BuildTempleLayout()
    {
        var placements = new List<TilePlacement>();
        AddGrid(placements, 2.1f, 3.35f, 5, 4, 0);
        AddGrid(placements, 2.88f, 4.0f, 3, 2, 1);
        AddGrid(placements, 3.27f, 4.62f, 2, 2, 2);
        AddGrid(placements, 3.66f, 5.24f, 1, 2, 3);
        return placements.ToArray();
    }

    private static TilePlacement[] BuildTwinCourtsLayout()
    {
        var placements = new List<TilePlacement>();
        AddGrid(placements, 1.5f, 4.65f, 3, 3, 0);
        AddGrid(placements, 5.62f, 4.65f, 3, 3, 0);
        AddGrid(placements, 2.67f, 5.27f, 4, 2, 1);
        AddGrid(placements, 3.06f, 4.03f, 3, 2, 2);
        return placements.ToArray();
    }

    private static TilePlacement[] BuildCrownLayout()
    {
        var placements = new List<TilePlacement>();
        AddGrid(placements, 2.05f, 4.9f, 5, 3, 0);
        AddGrid(placements, 2.44f, 4.28f, 4, 2, 1);
        AddGrid(placements, 2.83f, 3.66f, 3, 1, 2);
        AddGrid(placements, 3.22f, 3.04f, 2, 1, 3);
        AddGrid(placements, 1.27f, 5.52f, 1, 2, 0);
        AddGrid(placements, 5.95f, 5.52f, 1, 2, 0);
        return placements.ToArray();
    }

    private static void AddGrid(List<TilePlacement> placements, float startX, float startY, int columns, int rows, int layer)
    {
        for (var row = 0; row < rows; row++)
        {
            for (var column = 0; column < columns; column++)
            {
                // Columns step 0.78 and rows 0.62, just above MahjongBoard's overlap thresholds,
                // so adjacent cells do not cover each other.
                placements.Add(new TilePlacement(startX + (column * 0.78f), startY + (row * 0.62f), layer));
            }
        }
    }

    private static void Shuffle<T>(IList<T> items, Random random)
    {
        for (var index = items.Count - 1; index > 0; index--)
        {
            var swapIndex = random.Next(index + 1);
            (items[index], items[swapIndex]) = (items[swapIndex], items[index]);
        }
    }
}
