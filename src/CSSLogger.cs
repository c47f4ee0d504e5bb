using System;

namespace bridazo
{
    /// <summary>The library's logger: writes to System.Diagnostics.Trace, tagged with the owning type.</summary>
    public class CSSLogger
    {
        private readonly string Source;

        public CSSLogger(Type type)
        {
            Source = type?.FullName ?? "";
        }

        public void Info(string message)
        {
            System.Diagnostics.Trace.WriteLine(message, Source + " INFO");
        }

        public void Trace(string message)
        {
            System.Diagnostics.Trace.WriteLine(message, Source + " TRACE");
        }

        public void Error(Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(ex?.ToString(), Source + " ERROR");
        }

        /// <summary>Logs the exception and returns its message, with the inner exception's when there is one.</summary>
        public string ErrorMsg(Exception ex)
        {
            Error(ex);
            return ex.InnerException == null ? ex.Message : ex.Message + " - " + ex.InnerException.Message;
        }
    }
}
