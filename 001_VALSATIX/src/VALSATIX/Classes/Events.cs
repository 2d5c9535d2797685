/*
 * Declares callback signatures for progress reporting as count of total, and for each found device
 * object.
 */
namespace VALSATIX.Classes
{
    public delegate void IndexingObjectsEvent(object sender, int count, int total);

    public delegate void ObjectFoundEvent(object sender, PortableDeviceObject pdo);

    public delegate void ThumbnailDownloadedEvent(object sender, int count, int total);
}
