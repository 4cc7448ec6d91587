// Stand-in for the maker's own utility library, which can't be had: only the member the
// program calls. It renders an exception as its type, message and stack trace, followed by
// each inner exception in turn.
using System;
using System.Text;

namespace Itcs.Ktes.PMS.Commons.Utilities
{
    public static class ExceptionHelper
    {
        public static string ExceptionToString(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e != ex)
                {
                    sb.AppendLine("--- Inner Exception ---");
                }
                sb.AppendLine(e.GetType().FullName + ": " + e.Message);
                sb.AppendLine(e.StackTrace);
            }
            return sb.ToString();
        }
    }
}
