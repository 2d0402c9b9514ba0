namespace ZALRELIN.Device
{
   /// <summary>
   /// Interface IDataItem
   /// </summary>
   public interface IDataItem
   {
      /// <summary>
      /// Gives the item its owning list; Detach is the counterpart call.
      /// </summary>
      void Attach(DataItemListInternal owner);

      void Detach();

      /// <summary>
      /// Gets the original record.
      /// </summary>
      /// <value>The original record.</value>
      object OriginalRecord
      {
         get;
      }

      /// <summary>
      /// Gets the current record.
      /// </summary>
      /// <value>The record.</value>
      object Record
      {
         get;
      }

      /// <summary>
      /// Gets the state.
      /// </summary>
      /// <value>The state.</value>
      DataItemState ItemState
      {
         // DataItemState is a Flags enum, so test states with HasFlag or bit masks.
         get;
      }

      bool Modified
      {
         get;
      }

      /// <summary>
      /// Begin to edit an item.
      /// </summary>
      void BeginEdit();

      /// <summary>
      /// Accept changes to values of an item.
      /// </summary>
      void EndEdit();

      /// <summary>
      /// Cancel editing.
      /// </summary>
      void CancelEdit();

      /// <summary>
      /// Commit changes.
      /// </summary>
      void AcceptChanges();

      /// <summary>
      /// Roll back changes.
      /// </summary>
      void RejectChanges();

      /// <summary>
      /// Delete an item.
      /// </summary>
      void Delete();

      /// <summary>
      /// Part of the contract separately from BeginEdit and EndEdit.
      /// </summary>
      void SetModified();
   }
}
