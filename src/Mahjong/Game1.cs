/*
 * A MonoGame mahjong game with four screens: splash, privacy consent, menu and gameplay, chosen at
 * start-up from saved progress. The constructor rebuilds any saved board. Update turns each new
 * left-button press into one HandleClick call, which routes the click by the current screen and
 * changes the progress flags, the board or the screen. Every screen change, shuffle, non-winning
 * tile click and exit calls SaveProgress, which copies the board into the active session before
 * writing the whole progress object. Draw reads the same state each frame and uses the same
 * rectangles that clicks are tested against.
 */
using Mahjong.Gameplay;
using Mahjong.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Mahjong;

public sealed class Game1 : Game
{
    // Placeholder: the product's real privacy policy address is not known.
    private const string PrivacyPolicyUrl = "https://example.com/privacy";
    /// <summary>
    /// Converts board coordinates to pixels in TileBounds; for example X=1, Y=2, Layer=1 gives a
    /// 90×72 rectangle at (120-40-6, 240-220-6) = (74, 14).
    /// </summary>
    private const float TileScale = 120f;
    private const int TileWidth = 90;
    private const int TileHeight = 72;

    /// <summary>
    /// Indexed by BackgroundIndex modulo the length, so the index can grow past 3 as levels
    /// advance; for example 5 % 4 = 1 picks the second colour.
    /// </summary>
    private static readonly Color[] Backgrounds = [new(24, 72, 52), new(30, 52, 90), new(88, 44, 40), new(62, 48, 84)];
    /// <summary>
    /// Button rectangles are in back-buffer pixels and are used both for hit tests in HandleClick
    /// and for drawing, so the clickable area is exactly what is drawn.
    /// </summary>
    private static readonly Rectangle PolicyButton = new(312, 390, 400, 56);
    private static readonly Rectangle AcceptButton = new(312, 470, 400, 56);
    private static readonly Rectangle PlayButton = new(362, 380, 300, 56);
    private static readonly Rectangle HintButton = new(40, 640, 180, 52);
    private static readonly Rectangle ShuffleButton = new(240, 640, 180, 52);
    private static readonly Rectangle MenuButton = new(440, 640, 180, 52);
    private static readonly Rectangle MusicButton = new(804, 640, 180, 52);

    private enum Screen
    {
        Splash,
        Privacy,
        Menu,
        Gameplay
    }

    private readonly GraphicsDeviceManager _graphics;
    /// <summary>
    /// Loaded in a field initializer, which runs before the constructor body that reads
    /// ActiveSession.
    /// </summary>
    private readonly GameProgress _progress = GameProgressStore.Load();
    private readonly Random _random = new();
    private SpriteBatch _spriteBatch = null!;
    private SpriteFont _font = null!;
    private Texture2D _pixel = null!;
    private MouseState _previousMouse;
    private MahjongBoard? _board;
    /// <summary>
    /// Ids of the hinted pair; it is empty when there is no hint, and DrawBoard colours these tiles
    /// green.
    /// </summary>
    private int[] _hint = [];
    private string _message = "";
    private Screen _screen;

    public Game1()
    {
        _graphics = new GraphicsDeviceManager(this)
        {
            PreferredBackBufferWidth = 1024,
            PreferredBackBufferHeight = 720
        };
        Content.RootDirectory = "Content";
        IsMouseVisible = true;
        Window.Title = "Mahjong";

        // Rebuilds the tiles with their removed flags before restoring the selection, so the saved
        // selected id refers to a tile that exists.
        if (_progress.ActiveSession is { } session)
        {
            _board = new MahjongBoard(session.Tiles.Select(tile =>
                new MahjongTile(tile.Id, tile.FaceId, tile.X, tile.Y, tile.Layer) { IsRemoved = tile.IsRemoved }));
            _board.RestoreSelection(session.SelectedTileId);
        }

        // Gameplay is only chosen when a saved session exists, and in that case the block above
        // has already built _board.
        _screen = FirstScreen();
    }

    protected override void LoadContent()
    {
        _spriteBatch = new SpriteBatch(GraphicsDevice);
        _font = Content.Load<SpriteFont>("Font");
        // A 1×1 white texture, tinted at draw time, is used for every solid rectangle.
        _pixel = new Texture2D(GraphicsDevice, 1, 1);
        _pixel.SetData([Color.White]);
    }

    protected override void Update(GameTime gameTime)
    {
        var mouse = Mouse.GetState();
        // Only a released-to-pressed change counts, so a held button fires once; clicks are
        // ignored while the window is not active.
        if (IsActive && mouse.LeftButton == ButtonState.Pressed && _previousMouse.LeftButton == ButtonState.Released)
        {
            HandleClick(mouse.Position);
        }

        // Stored after handling so that the next frame compares against this frame's state.
        _previousMouse = mouse;
        base.Update(gameTime);
    }

    protected override void OnActivated(object sender, EventArgs args)
    {
        PlatformBridge.BackgroundMusic?.OnResume();
        base.OnActivated(sender, args);
    }

    protected override void OnDeactivated(object sender, EventArgs args)
    {
        PlatformBridge.BackgroundMusic?.OnPause();
        base.OnDeactivated(sender, args);
    }

    protected override void OnExiting(object sender, ExitingEventArgs args)
    {
        SaveProgress();
        base.OnExiting(sender, args);
    }

    private Screen FirstScreen()
    {
        // The checks run in order, so the splash comes before the privacy screen, which must be
        // accepted before the menu or a resumed game is shown.
        if (!_progress.HasSeenSplash)
        {
            return Screen.Splash;
        }

        if (!_progress.HasAcceptedPrivacyPolicy)
        {
            return Screen.Privacy;
        }

        return _progress.ActiveSession is { ResumeToGameplay: true } ? Screen.Gameplay : Screen.Menu;
    }

    private void HandleClick(Point point)
    {
        switch (_screen)
        {
            // Any click anywhere dismisses the splash; FirstScreen then moves on to privacy or
            // beyond.
            case Screen.Splash:
                _progress.HasSeenSplash = true;
                ShowScreen(FirstScreen());
                break;
            // The when guards mean a Privacy click outside both buttons matches no case and does
            // nothing.
            case Screen.Privacy when PolicyButton.Contains(point):
                // A missing ExternalLinks gives null, which is also not true, so both a missing
                // bridge and a failed open show the message.
                if (PlatformBridge.ExternalLinks?.OpenUrl(PrivacyPolicyUrl) != true)
                {
                    _message = $"Could not open a browser: {PrivacyPolicyUrl}";
                }

                break;
            case Screen.Privacy when AcceptButton.Contains(point):
                _progress.HasAcceptedPrivacyPolicy = true;
                ShowScreen(FirstScreen());
                break;
            // Placed before the Screen.Gameplay catch-all so that clicking the music button never
            // selects a tile.
            case Screen.Menu or Screen.Gameplay when MusicButton.Contains(point):
                PlatformBridge.BackgroundMusic?.ToggleMute();
                break;
            case Screen.Menu when PlayButton.Contains(point):
                // A new level 1 is dealt only when there is no session; otherwise Play resumes the
                // existing board.
                if (_progress.ActiveSession is null)
                {
                    StartLevel(1, 0, 0);
                }

                ShowScreen(Screen.Gameplay);
                break;
            case Screen.Gameplay when HintButton.Contains(point):
                _hint = _board!.GetHintPair();
                // An empty result means no exposed matching pair exists.
                _message = _hint.Length == 0 ? "No moves left: press Shuffle" : "";
                break;
            case Screen.Gameplay when ShuffleButton.Contains(point):
                _board!.Shuffle(_random);
                // The stale hint ids are cleared because shuffling changes which tiles match.
                _hint = [];
                _message = "";
                SaveProgress();
                break;
            case Screen.Gameplay when MenuButton.Contains(point):
                ShowScreen(Screen.Menu);
                break;
            // Must stay last among the Gameplay cases so that the buttons above take priority over
            // tile clicks.
            case Screen.Gameplay:
                SelectTileAt(point);
                break;
        }
    }

    private void SelectTileAt(Point point)
    {
        // Picks the topmost tile under the point, the highest Layer among live tiles; the sort is
        // stable, so among tiles on the same layer the one later in Tiles wins.
        var tile = _board!.Tiles
            .Where(candidate => !candidate.IsRemoved && TileBounds(candidate).Contains(point))
            .OrderBy(candidate => candidate.Layer)
            .LastOrDefault();
        if (tile is null)
        {
            return;
        }

        var session = _progress.ActiveSession!;
        // Blocked or removed tiles come back as Ignored, which changes neither the score nor the
        // board.
        var result = _board.SelectTile(tile.Id);
        if (result.Action == BoardSelectionAction.Matched)
        {
            session.Score += 10;
            _hint = [];
            _message = "";
        }

        if (_board.IsWon)
        {
            _progress.TotalWins++;
            // Carries the score into the next level and advances the background; for example
            // winning level 2 with score 120 and background 1 starts level 3 with 120 and
            // background 2.
            StartLevel(session.Level + 1, session.Score, session.BackgroundIndex + 1);
            // ShowScreen saves the new level, so the return skips the second save below.
            ShowScreen(Screen.Menu);
            return;
        }

        SaveProgress();
    }

    private void StartLevel(int level, int score, int backgroundIndex)
    {
        // The session starts with no saved tiles; the next SaveProgress fills them from this
        // board.
        _board = MahjongLevelFactory.Create(level, _random);
        _progress.ActiveSession = new SavedGameSession { Level = level, Score = score, BackgroundIndex = backgroundIndex };
        _hint = [];
    }

    private void ShowScreen(Screen screen)
    {
        // Set before saving so that ResumeToGameplay records the screen being entered.
        _screen = screen;
        _message = "";
        SaveProgress();
    }

    private void SaveProgress()
    {
        // Without a board or session only the flags and win count are written.
        if (_board is not null && _progress.ActiveSession is { } session)
        {
            session.SelectedTileId = _board.SelectedTileId;
            session.ResumeToGameplay = _screen == Screen.Gameplay;
            // Builds new SavedTileState objects each time, so the session holds a snapshot rather
            // than the live tiles.
            session.Tiles = _board.Tiles
                .Select(tile => new SavedTileState
                {
                    Id = tile.Id,
                    FaceId = tile.FaceId,
                    X = tile.X,
                    Y = tile.Y,
                    Layer = tile.Layer,
                    IsRemoved = tile.IsRemoved
                })
                .ToList();
        }

        GameProgressStore.Save(_progress);
    }

    private static Rectangle TileBounds(MahjongTile tile)
    {
        return new Rectangle(
            (int)(tile.X * TileScale) - 40 - (tile.Layer * 6),
            (int)(tile.Y * TileScale) - 220 - (tile.Layer * 6),
            TileWidth,
            TileHeight);
    }

    protected override void Draw(GameTime gameTime)
    {
        var session = _progress.ActiveSession;
        // With no session the first colour is used.
        GraphicsDevice.Clear(Backgrounds[(session?.BackgroundIndex ?? 0) % Backgrounds.Length]);
        _spriteBatch.Begin();

        switch (_screen)
        {
            case Screen.Splash:
                DrawCentered("Mahjong", 220, 3f);
                DrawCentered("Click to start", 420, 1f);
                break;
            case Screen.Privacy:
                DrawCentered("Privacy policy", 200, 2f);
                DrawCentered("Please read and accept the privacy policy to play.", 300, 1f);
                DrawButton(PolicyButton, "Read the privacy policy");
                DrawButton(AcceptButton, "Accept");
                break;
            case Screen.Menu:
                DrawCentered("Mahjong", 140, 3f);
                DrawCentered($"Total wins: {_progress.TotalWins}", 260, 1f);
                // With no session the menu shows level 1, matching what Play will deal.
                DrawCentered($"Level {session?.Level ?? 1}", 300, 1f);
                DrawButton(PlayButton, "Play");
                break;
            case Screen.Gameplay:
                DrawBoard();
                _spriteBatch.DrawString(_font, $"Level {session!.Level}    Score {session.Score}    Matches left {_board!.MatchesRemaining}", new Vector2(40, 24), Color.White);
                DrawButton(HintButton, "Hint");
                DrawButton(ShuffleButton, "Shuffle");
                DrawButton(MenuButton, "Menu");
                break;
        }

        if (_screen is Screen.Menu or Screen.Gameplay)
        {
            DrawButton(MusicButton, PlatformBridge.BackgroundMusic?.IsMuted == true ? "Music: off" : "Music: on");
        }

        // Drawn on every screen, so a message stays visible until ShowScreen or a later action
        // clears it.
        DrawCentered(_message, 614, 1f);
        _spriteBatch.End();
        base.Draw(gameTime);
    }

    private void DrawBoard()
    {
        // Draws lower layers first so higher tiles overlap them, which agrees with SelectTileAt
        // choosing the highest layer.
        foreach (var tile in _board!.Tiles.Where(tile => !tile.IsRemoved).OrderBy(tile => tile.Layer))
        {
            var bounds = TileBounds(tile);
            // Selection takes precedence over hint, which takes precedence over the plain face.
            var face = tile.Id == _board.SelectedTileId ? Color.Gold : _hint.Contains(tile.Id) ? Color.LightGreen : Color.Ivory;
            if (!_board.IsExposed(tile.Id))
            {
                // Tiles that are not exposed are drawn at 60% brightness to show they cannot be
                // picked.
                face = new Color(face.ToVector3() * 0.6f);
            }

            _spriteBatch.Draw(_pixel, bounds, Color.DimGray);
            // Drawing the grey rectangle first and then a 3-pixel inset face leaves a grey border.
            bounds.Inflate(-3, -3);
            _spriteBatch.Draw(_pixel, bounds, face);
            DrawText(tile.FaceId.ToString(), bounds.Center.ToVector2(), 1f, Color.Black);
        }
    }

    private void DrawButton(Rectangle bounds, string label)
    {
        _spriteBatch.Draw(_pixel, bounds, Color.DimGray);
        bounds.Inflate(-2, -2);
        _spriteBatch.Draw(_pixel, bounds, Color.Wheat);
        DrawText(label, bounds.Center.ToVector2(), 1f, Color.Black);
    }

    private void DrawCentered(string text, float y, float scale)
    {
        // Centres on the preferred back-buffer width, giving x = 512 at 1024 wide.
        DrawText(text, new Vector2(_graphics.PreferredBackBufferWidth / 2f, y), scale, Color.White);
    }

    private void DrawText(string text, Vector2 center, float scale, Color color)
    {
        // An origin of half the measured size centres the text on the given point, and scaling
        // happens around that centre.
        var origin = _font.MeasureString(text) / 2f;
        _spriteBatch.DrawString(_font, text, center, color, 0f, origin, scale, SpriteEffects.None, 0f);
    }
}
