// Stand-in for MediaManager's player state (MediaManager.Player) and media item (MediaManager.Library).
namespace MediaManager.Player
{
    public enum MediaPlayerState { Stopped, Playing, Paused }
}

namespace MediaManager.Library
{
    public interface IMediaItem
    {
    }
}
