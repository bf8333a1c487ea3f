/*
 * Contract for opening a URL, reporting the outcome as a bool.
 */
namespace Mahjong.Platform;

public interface IExternalLinkService
{
    bool OpenUrl(string url);
}
