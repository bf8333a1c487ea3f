/*
 * Saves player progress as indented JSON in a single file under the local application data folder,
 * and defines the shape of that data. Load never throws and never returns null: a missing file, a
 * file holding JSON null, or any read or parse error each give a fresh default GameProgress. Save
 * writes the same path and swallows every failure. A saved session holds level, score, background,
 * the selected tile and each tile's face, position, layer and removed flag.
 */
using System.Text.Json;

namespace Mahjong;

public static class GameProgressStore
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };

    /// <summary>
    /// The path is rebuilt on each access, so Load and Save always resolve the same file.
    /// </summary>
    private static string ProgressFilePath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mahjong-progress.json");

    public static GameProgress Load()
    {
        try
        {
            if (!File.Exists(ProgressFilePath))
            {
                return new GameProgress();
            }

            // The null fallback covers a file whose whole content is the JSON literal null.
            return JsonSerializer.Deserialize<GameProgress>(File.ReadAllText(ProgressFilePath), JsonOptions) ?? new GameProgress();
        }
        catch
        {
            // Corrupt or unreadable data discards the saved state rather than stopping startup.
            return new GameProgress();
        }
    }

    public static void Save(GameProgress progress)
    {
        try
        {
            var directory = Path.GetDirectoryName(ProgressFilePath);
            // The directory is created first because WriteAllText does not create missing folders.
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var json = JsonSerializer.Serialize(progress, JsonOptions);
            File.WriteAllText(ProgressFilePath, json);
        }
        catch
        {
            // Ignore persistence failures so gameplay never blocks on file IO.
        }
    }
}

public sealed class GameProgress
{
    public int TotalWins { get; set; }

    public bool HasAcceptedPrivacyPolicy { get; set; }

    public bool HasSeenSplash { get; set; }

    public SavedGameSession? ActiveSession { get; set; }
}

public sealed class SavedGameSession
{
    public int Level { get; set; }

    public int Score { get; set; }

    public int BackgroundIndex { get; set; }

    public bool ResumeToGameplay { get; set; }

    /// <summary>
    /// Null when nothing was selected; MahjongBoard.RestoreSelection also drops it if that tile is
    /// already removed.
    /// </summary>
    public int? SelectedTileId { get; set; }

    public List<SavedTileState> Tiles { get; set; } = [];
}

public sealed class SavedTileState
{
    public int Id { get; set; }

    public int FaceId { get; set; }

    public float X { get; set; }

    public float Y { get; set; }

    public int Layer { get; set; }

    public bool IsRemoved { get; set; }
}
