namespace ZALRELIN.Device
{
   /// <summary>
   /// Delegate DataItemChangeEventHandler
   /// </summary>
   /// <param name="sender">The source of the event.</param>
   /// <param name="e">The <see cref="ZALRELIN.Device.DataItemChangeEventArgs" /> instance containing the event data.</param>
   public delegate void DataItemChangeEventHandler(object sender, DataItemChangeEventArgs e);

   /// <summary>
   /// Delegate DataItemCommitEventHandler
   /// </summary>
   /// <param name="sender">The source of the event.</param>
   /// <param name="e">The <see cref="ZALRELIN.Device.DataItemCommitEventArgs" /> instance containing the event data.</param>
   public delegate void DataItemCommitEventHandler(object sender, DataItemCommitEventArgs e);
}
