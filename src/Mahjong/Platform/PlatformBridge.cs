/*
 * Static slots for registered platform services; either may be null.
 */
namespace Mahjong.Platform;

public static class PlatformBridge
{
    public static IBackgroundMusicService? BackgroundMusic { get; set; }

    public static IExternalLinkService? ExternalLinks { get; set; }
}
