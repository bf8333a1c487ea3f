/*
 * Background music control with mute toggling and app pause and resume hooks.
 */
namespace Mahjong.Platform;

public interface IBackgroundMusicService : IDisposable
{
    bool IsMuted { get; }

    void Start();

    void ToggleMute();

    void OnPause();

    void OnResume();
}
