using System;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// The parts of a contact's name.
    /// </summary>
    public struct ContactName
    {
        public String First;
        public String Middle;
        public String Last;
        public String Full;
    }
}
