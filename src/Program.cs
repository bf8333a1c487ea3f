/*
 * Wires desktop implementations of background music and link opening into PlatformBridge, runs the
 * game, then tears those services down. Main registers the services, creates Game1, sets the
 * window icon from its handle, starts the music and blocks in Run. On exit or exception, the
 * finally block disposes the music service and clears both bridge slots. The music service tracks
 * mute state and whether playback should resume after the app returns to the foreground.
 */
using System;
using System.IO;
using Mahjong;
using Mahjong.Platform;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Xna.Framework.Media;

internal class Program
{
    private static void Main(string[] args)
    {
        // Both paths resolve beside the executable, and both services are set before Game1 is
        // constructed.
        PlatformBridge.BackgroundMusic = new DesktopBackgroundMusicService(
            Path.Combine(AppContext.BaseDirectory, "BackgroundMusic.ogg"));
        PlatformBridge.ExternalLinks = new DesktopExternalLinkService();

        try
        {
            using var game = new Game1();
            // The icon needs the game's native window handle, so it is applied after construction
            // and before Run.
            DesktopWindowIconService.Apply(game.Window.Handle, Path.Combine(AppContext.BaseDirectory, "icon.ico"));
            PlatformBridge.BackgroundMusic.Start();
            game.Run();
        }
        finally
        {
            // Because this runs in finally, cleanup happens even when construction or Run throws.
            PlatformBridge.BackgroundMusic?.Dispose();
            PlatformBridge.BackgroundMusic = null;
            PlatformBridge.ExternalLinks = null;
        }
    }
}

namespace Mahjong
{
    internal sealed class DesktopBackgroundMusicService : IBackgroundMusicService, IDisposable
    {
        private readonly string _musicPath;
        private Song? _song;
        /// <summary>
        /// Records whether music was playing at OnPause; ToggleMute clears it when muting.
        /// </summary>
        private bool _resumeOnForeground;

        public DesktopBackgroundMusicService(string musicPath)
        {
            _musicPath = musicPath;
        }

        public bool IsMuted { get; private set; }

        public void Start()
        {
            // Returns early when muted, already playing or the file is missing, so repeated Start
            // calls are harmless.
            if (IsMuted ||
                MediaPlayer.State == MediaState.Playing ||
                !File.Exists(_musicPath))
            {
                return;
            }

            try
            {
                // The Song is created once and reused by later Start calls.
                _song ??= Song.FromUri("BackgroundMusic", new Uri(_musicPath));
                MediaPlayer.IsRepeating = true;
                MediaPlayer.Volume = 0.38f;
                MediaPlayer.Play(_song);
            }
            catch
            {
            }
        }

        public void ToggleMute()
        {
            IsMuted = !IsMuted;
            if (IsMuted)
            {
                _resumeOnForeground = false;
                if (MediaPlayer.State == MediaState.Playing)
                {
                    MediaPlayer.Pause();
                }
            }
            else
            {
                Start();
            }
        }

        public void OnPause()
        {
            // For example, if music is playing at pause, this becomes true and playback pauses; if
            // muted, the state is not Playing, so it stays false.
            _resumeOnForeground = MediaPlayer.State == MediaState.Playing;
            if (_resumeOnForeground)
            {
                MediaPlayer.Pause();
            }
        }

        public void OnResume()
        {
            if (!IsMuted && _resumeOnForeground)
            {
                Start();
            }
        }

        public void Dispose()
        {
            try
            {
                MediaPlayer.Stop();
                _song?.Dispose();
            }
            catch
            {
            }
        }
    }

    internal sealed class DesktopExternalLinkService : IExternalLinkService
    {
        /// <summary>
        /// True only means Process.Start did not throw; any exception yields false.
        /// </summary>
        public bool OpenUrl(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url)
                {
                    UseShellExecute = true
                });
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    internal static class DesktopWindowIconService
    {
        private const uint ImageIcon = 1;
        private const uint LoadFromFile = 0x00000010;
        private const uint LoadDefaultSize = 0x00000040;
        private const int WindowSetIcon = 0x0080;

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern nint LoadImage(nint instance, string name, uint type, int width, int height, uint load);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern nint SendMessage(nint windowHandle, int message, nint wParam, nint lParam);

        private static nint _largeIcon;
        private static nint _smallIcon;

        public static void Apply(nint windowHandle, string iconPath)
        {
            // Does nothing off Windows, with a zero handle, or without the icon file.
            if (!OperatingSystem.IsWindows() || windowHandle == nint.Zero || !File.Exists(iconPath))
            {
                return;
            }

            // The large icon uses the system default size, while the small one is loaded at 16x16.
            _largeIcon = LoadImage(nint.Zero, iconPath, ImageIcon, 0, 0, LoadFromFile | LoadDefaultSize);
            _smallIcon = LoadImage(nint.Zero, iconPath, ImageIcon, 16, 16, LoadFromFile);

            if (_largeIcon != nint.Zero)
            {
                // Each icon is sent only if it loaded, so one may be applied without the other.
                _ = SendMessage(windowHandle, WindowSetIcon, new nint(1), _largeIcon);
            }

            if (_smallIcon != nint.Zero)
            {
                _ = SendMessage(windowHandle, WindowSetIcon, nint.Zero, _smallIcon);
            }
        }
    }
}
