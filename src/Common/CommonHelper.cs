using System;
using System.Text;

namespace SMSPanel.Common
{
    public static class CommonHelper
    {
        public static string GetExceptionErrorMessage(Exception ex)
        {
            // Outermost message first, then each inner one after a space, e.g. "Outer Inner".
            var result = new StringBuilder(ex.Message);
            for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                result.Append(" ").Append(inner.Message);
            }

            return result.ToString();
        }
    }
}
