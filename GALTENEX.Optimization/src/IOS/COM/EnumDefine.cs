/*
 * Integer codes for progress stages, connection state and photo-database scopes; each counts up
 * from zero in declaration order.
 */
namespace GALTENEX.Optimization.IOS.COM
{
    public enum emProgress: int
    {
        emProgressCount = 0,
        emProgressCur,
        emProgressEnd,
        emProgressCompressCount,
        emProgressCompressCur,
        emProgressCompressEnd,
        emProgressUpdataing,
        emProgressUpdataEnd
    }

    public enum emConnType: int
    {
        emConnection = 0,
        emDisconnect
    }

    public enum emPhotodbDataType : int
    {
        emPhotoAll = 0,
        emCamPhoto,
        emPhotoLib
    }
}
