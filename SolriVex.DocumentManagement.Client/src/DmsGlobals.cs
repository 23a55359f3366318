namespace SolriVex.DocumentManagement.Client
{
    public static class DmsGlobals
    {
        /// <summary>Attempts at opening a control file that another process holds.</summary>
        public static int FileOperationRetryLimit = 10;

        /// <summary>Milliseconds between those attempts.</summary>
        public static int FileOperationRetryWait = 500;
    }
}
