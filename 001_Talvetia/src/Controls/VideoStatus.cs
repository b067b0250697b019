/*
 * Video playback states; the default value 0 is NotReady.
 */
namespace TalveTia.Controls
{
    public enum VideoStatus
    {
        NotReady,
        Playing,
        Paused
    }
}
