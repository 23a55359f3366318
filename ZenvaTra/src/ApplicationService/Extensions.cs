using System;

namespace ZenvaTra.ApplicationService
{
    /// <summary>
    /// Extension methods required by iBench.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// inserts the insertText string after the insertAfterText text in the string str
        /// </summary>
        /// <param name="str"></param>
        /// <param name="insertAfterText"></param>
        /// <param name="insertText"></param>
        /// <returns>the modified string</returns>
        public static string InsertAfter(this string str, string insertAfterText, string insertText)
        {
            string ret = str;
            try
            {
                int pos = str.IndexOf(insertAfterText);
                if (pos >= 0)
                {
                    pos += insertAfterText.Length;
                    ret = str.Insert(pos, insertText);
                }
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// like the above, but inserts after the last instance of insertAfterText, rather than the first
        /// </summary>
        /// <param name="str"></param>
        /// <param name="insertAfterText"></param>
        /// <param name="insertText"></param>
        /// <returns></returns>
        public static string InsertAfterLast(this string str, string insertAfterText, string insertText)
        {
            string ret = str;
            try
            {
                int lastIndex = str.LastIndexOf(insertAfterText);
                int pos = lastIndex + insertAfterText.Length;
                if (lastIndex >= 0 && pos > 0)
                {
                    ret = str.Insert(pos, insertText);
                }
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// inserts before instead of after
        /// </summary>
        /// <param name="str"></param>
        /// <param name="insertBeforeText"></param>
        /// <param name="insertText"></param>
        /// <returns></returns>
        public static string InsertBefore(this string str, string insertBeforeText, string insertText)
        {
            string ret = str;
            try
            {
                int pos = str.IndexOf(insertBeforeText);
                if (pos >= 0)
                {
                    ret = str.Insert(pos, insertText);
                }
            }
            catch { }
            return ret;
        }
    }
}
