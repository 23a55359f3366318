namespace SolriVex.DocumentManagement.Client
{
    /// <summary>How LMCustomDocumentProperties treats a document: view leaves it unchanged, edit writes the properties, edit-prompt asks first.</summary>
    public enum CustomPropertyMode
    {
        View,
        Edit,
        EditPrompt
    }

    /// <summary>The custom document properties written into Word documents, by name.</summary>
    public enum LMCustomProperties
    {
        LMFolioNo,
        LMOriginalFolioNo,
        LMFolioBasedOn,
        LMVersionNo,
        LMFolioVersionNo,
        LMFileNo,
        LMFileInd
    }
}
