/*
 * Powers-of-two flags for a data item's state; None means no flag set.
 */
namespace ZALRELIN.Device
{
   using System;

   /// <summary>
   /// Enum DataItemState
   /// </summary>
   [Flags]
   public enum DataItemState
   {
      None = 0,
      Detached = 1,
      Unchanged = 2,
      Added = 4,
      Deleted = 8,
      Modified = 16
   }
}
