/*
 * Single-method contract in which Assign receives a source object of any type.
 */
namespace ZALRELIN.Device
{
    public interface IMobileAssignable
    {
        void Assign(object source);
    }
}
