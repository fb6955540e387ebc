/*
 * Playback states of a video: not ready, playing or paused.
 */
namespace DaltaRa.FormsVideoLibrary
{
    public enum VideoStatus { NotReady, Playing, Paused }
}
