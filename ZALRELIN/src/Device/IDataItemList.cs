namespace ZALRELIN.Device
{
   using System.Collections;

   /// <summary>
   /// Interface IDataItemList
   /// </summary>
   public interface IDataItemList : ICollection
   {
      bool Modified
      {
         get;
      }

      /// <summary>
      /// Roll back changes.
      /// </summary>
      void RejectChanges();
      /// <summary>
      /// Handlers receive DataItemCommitEventArgs; ICollection already supplies Count and
      /// enumeration.
      /// </summary>
      event DataItemCommitEventHandler ItemCommited;
   }
}
