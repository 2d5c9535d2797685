/*
 * Enumerates portable device categories, from generic to audio recorder, numbered zero through
 * six.
 */
namespace VALSATIX.Classes
{
    public enum DeviceTypes
    {
        WPD_GENERIC = 0,
        WPD_CAMERA = 1,
        WPD_MEDIA_PLAYER = 2,
        WPD_PHONE = 3,
        WPD_VIDEO = 4,
        WPD_PIM = 5,
        WPD_AUDIO_RECORDER = 6,
    }
}
