using System;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// A note of the notes database (NoteType.Old: notes.sqlite, NoteType.New: NoteStore.sqlite).
    /// </summary>
    public class NoteItem : INote
    {
        public NoteType SqlType { get; set; }
        public int Id { get; set; }
        public int BodyId { get; set; }
        public bool Deleted { get; set; }
        public int iCloudId { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifiedTime { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public string Summary { get; set; }
        public string Content { get; set; }
        public int IniCloud { get; set; }
        public int InNoteId { get; set; }
        public int MediaId { get; set; }
        public int iCloudOperationId { get; set; }
        public string AttachFileName { get; set; }
        public string ArtworkId { get; set; }
        public bool IsEncry { get; set; }
        public string PassWord { get; set; }
    }
}
