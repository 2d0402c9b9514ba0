/*
 * Four hash variant codes, numbered 0 to 3 in order.
 */
namespace GALTENEX.Optimization.IOS.COM
{
    public enum HashVersion : int
    {
        Hash58 = 0,
        Hash72 = 1,
        HashAB = 2,
        NoHash = 3
    }
}
