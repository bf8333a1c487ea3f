/*
 * Tests that saving and loading progress keeps every field, and that an unreadable file loads as
 * fresh progress. Each test class instance makes its own temporary directory and points
 * XDG_DATA_HOME at it, and the tests rely on the store resolving its file there.
 */
namespace Mahjong.Tests;

public sealed class GameProgressStoreTests
{
    /// <summary>
    /// A new directory per instance keeps files from different tests apart.
    /// </summary>
    private readonly string _dataHome = Directory.CreateTempSubdirectory().FullName;

    public GameProgressStoreTests()
    {
        // This is process-wide and must be set before any Save or Load in the test.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
    }

    [Fact]
    public void Save_ThenLoad_KeepsTheSession()
    {
        // Every value differs from its default, so a field lost in the round trip fails an
        // assertion.
        GameProgressStore.Save(new GameProgress
        {
            TotalWins = 2,
            HasAcceptedPrivacyPolicy = true,
            HasSeenSplash = true,
            ActiveSession = new SavedGameSession
            {
                Level = 3,
                Score = 40,
                BackgroundIndex = 2,
                ResumeToGameplay = true,
                SelectedTileId = 5,
                Tiles = [new SavedTileState { Id = 5, FaceId = 12, X = 1.5f, Y = 4.65f, Layer = 1, IsRemoved = true }]
            }
        });

        var progress = GameProgressStore.Load();

        Assert.Equal(2, progress.TotalWins);
        Assert.True(progress.HasAcceptedPrivacyPolicy && progress.HasSeenSplash);
        var session = progress.ActiveSession!;
        Assert.Equal((3, 40, 2, true, 5), (session.Level, session.Score, session.BackgroundIndex, session.ResumeToGameplay, session.SelectedTileId));
        var tile = Assert.Single(session.Tiles);
        Assert.Equal((5, 12, 1.5f, 4.65f, 1, true), (tile.Id, tile.FaceId, tile.X, tile.Y, tile.Layer, tile.IsRemoved));
    }

    [Fact]
    public void Load_GivesFreshProgressForAnUnreadableFile()
    {
        // Writes malformed JSON under the file name the store reads.
        File.WriteAllText(Path.Combine(_dataHome, "mahjong-progress.json"), "{ not json");

        var progress = GameProgressStore.Load();

        Assert.Equal(0, progress.TotalWins);
        Assert.False(progress.HasSeenSplash);
        // Load is expected to fall back to defaults instead of throwing.
        Assert.Null(progress.ActiveSession);
    }
}
