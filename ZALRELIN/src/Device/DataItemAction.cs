/*
 * Powers-of-two flags naming data item actions, so several combine by bitwise OR.
 */
namespace ZALRELIN.Device
{
   using System;

   /// <summary>
   /// Enum DataItemAction
   /// </summary>
   [Flags]
   public enum DataItemAction
   {
      Nothing = 0,
      Delete = 1, Change = 2, Rollback = 4, Commit = 8, Add = 16
   }
}
