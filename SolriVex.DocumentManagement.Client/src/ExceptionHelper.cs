using System;
using System.Text;

namespace SolriVex.DocumentManagement.Client
{
    /// <summary>
    /// Shows exceptions to the user: the message of the exception and of each inner exception.
    /// </summary>
    public static class ExceptionHelper
    {
        public static string GetText(Exception ex)
        {
            var text = new StringBuilder();
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (text.Length > 0)
                {
                    text.AppendLine();
                }
                text.Append(e.Message);
            }
            return text.ToString();
        }

        public static void Show(Exception ex, string caption)
        {
            MessageBoxHelper.ShowError(null, GetText(ex), caption);
        }
    }
}
