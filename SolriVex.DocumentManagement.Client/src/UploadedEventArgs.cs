using System;

namespace SolriVex.DocumentManagement.Client
{
    public class DocumentPrecedentUploadedEventArgs : EventArgs
    {
        public DocumentPrecedentUploadedEventArgs(string precedentId, string fileName)
        {
            PrecedentId = precedentId;
            FileName = fileName;
        }

        public string PrecedentId { get; }

        public string FileName { get; }
    }

    public class FormsProcessingFormUploadedEventArgs : EventArgs
    {
        public FormsProcessingFormUploadedEventArgs(string formId, string fileName)
        {
            FormId = formId;
            FileName = fileName;
        }

        public string FormId { get; }

        public string FileName { get; }
    }
}
