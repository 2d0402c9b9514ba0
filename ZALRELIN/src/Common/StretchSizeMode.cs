/*
 * Declares five named sizing modes; no behavior is attached to them here.
 */
namespace ZALRELIN.Common
{
    public enum StretchSizeMode
    {
        Normal,
        Stretch,
        Center,
        Zoom,
        PanScan,
    }
}
