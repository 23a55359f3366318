// Stand-in for the Microsoft Word COM interop assembly (Microsoft.Office.Interop.Word), which no
// registry serves. Word is a whole host program; this plain stand-in only lets the calling code run:
// it keeps the host's open documents in memory (one list for every Application object, as Word is a
// single host) and has no fields or tables of contents to update; the selection is a span of the text typed into
// the host. A program that edits its text with Word (Outlook's mail editor) gets a document over that text, with a
// selection of its own. Only the members the callers use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Microsoft.Office.Interop.Outlook")]

namespace Microsoft.Office.Interop.Word
{
    public enum WdFieldType { wdFieldDocProperty = 85 }

    public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdPromptToSaveChanges = -2, wdSaveChanges = -1 }

    public class Application
    {
        private static readonly Documents OpenDocuments = new Documents();
        private static readonly Selection CurrentSelection = new Selection();
        private readonly Selection _selection = CurrentSelection;

        public Application() { }

        /// <summary>Word as the editor of another program's text, selecting in that text.</summary>
        internal Application(Selection selection) { _selection = selection; }

        public bool Visible { get; set; }

        /// <summary>Whether the focus is in a mail's header (its subject or addresses) rather than its body.</summary>
        public bool FocusInMailHeader { get; set; }

        public Selection Selection => _selection;

        public Documents Documents => OpenDocuments;

        public void Quit()
        {
            OpenDocuments.Clear();
        }
    }

    public class Documents : IEnumerable
    {
        private readonly List<Document> _documents = new List<Document>();

        public int Count { get { lock (_documents) return _documents.Count; } }

        public Document Open(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Word cannot find the document.", fileName);
            var document = new Document(this, Path.GetFullPath(fileName));
            lock (_documents) _documents.Add(document);
            return document;
        }

        internal void Remove(Document document) { lock (_documents) _documents.Remove(document); }

        internal void Clear() { lock (_documents) _documents.Clear(); }

        public IEnumerator GetEnumerator() { lock (_documents) return _documents.ToArray().GetEnumerator(); }
    }

    public class Document
    {
        private readonly Documents _owner;
        private readonly Application _editor;

        internal Document(Documents owner, string fullName)
        {
            _owner = owner;
            FullName = fullName;
            Saved = true;
        }

        /// <summary>The text another program edits with Word (a mail's body in Outlook), read and written through it.</summary>
        internal Document(Func<string> read, Action<string> write) : this(null, "")
        {
            _editor = new Application(new Selection(read, write));
        }

        public string FullName { get; }

        public Application Application => _editor ?? new Application();

        public bool Saved { get; set; }

        public Fields Fields { get; } = new Fields();

        public TablesOfContents TablesOfContents { get; } = new TablesOfContents();

        // The stand-in holds no edits of its own: the file on disk is the document, so saving
        // only marks it saved.
        public void Save() { Saved = true; }

        public void SaveAs() { Saved = true; }

        public void Close(WdSaveOptions saveChanges = WdSaveOptions.wdPromptToSaveChanges) { _owner?.Remove(this); }
    }

    /// <summary>The selection: the span Start to End of the text typed into the host (or of the text it edits for another program).</summary>
    public class Selection
    {
        private readonly Func<string> _read;
        private readonly Action<string> _write;
        private string _typed = "";
        private int _start, _end;

        public Selection()
        {
            _read = () => _typed;
            _write = text => _typed = text;
        }

        internal Selection(Func<string> read, Action<string> write)
        {
            _read = () => read() ?? "";
            _write = write;
        }

        public int Start { get => _start; set { _start = System.Math.Max(0, System.Math.Min(value, _read().Length)); _end = System.Math.Max(_start, _end); } }

        public int End { get => _end; set => _end = System.Math.Max(_start, System.Math.Min(value, _read().Length)); }

        public string Text => _read().Substring(_start, _end - _start);

        /// <summary>Inserts the text at the end of the selection, which grows to hold it.</summary>
        public void InsertAfter(string Text)
        {
            var text = _read();
            _end = System.Math.Min(_end, text.Length);
            _start = System.Math.Min(_start, _end);
            _write(text.Insert(_end, Text));
            _end += Text.Length;
        }
    }

    public class Fields
    {
        public int Count => 0;

        public Field this[int index] => throw new System.ArgumentOutOfRangeException(nameof(index));
    }

    public class Field
    {
        public WdFieldType Type { get; }

        public void Update() { }
    }

    public class TablesOfContents
    {
        public int Count => 0;

        public TableOfContents this[int index] => throw new System.ArgumentOutOfRangeException(nameof(index));
    }

    public class TableOfContents
    {
        public void Update() { }
    }
}
