using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Mitano.Common
{
    /// <summary>
    /// Shows, writes and formats exceptions, inner exceptions included.
    /// </summary>
    public static class ExceptionHandler
    {
        public static void Show(object exception, string context, string more = null)
        {
            string text = exception is Exception ? ToString((Exception)exception) : Convert.ToString(exception);
            if (!string.IsNullOrEmpty(more))
                text += "\r\n" + more;
            MessageBox.Show(text, "Error (" + context + ")", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Writes an Exception element with the type, message, context and stack, nesting each
        /// inner exception.
        /// </summary>
        public static void WriteXml(XmlWriter Writer, Exception Exception, string Context, string More)
        {
            Writer.WriteStartElement("Exception");
            Writer.WriteAttributeString("Type", Exception.GetType().ToString());
            Writer.WriteAttributeString("Message", Exception.Message);
            if (!string.IsNullOrEmpty(Context))
                Writer.WriteAttributeString("Context", Context);
            if (!string.IsNullOrEmpty(More))
                Writer.WriteAttributeString("More", More);
            if (Exception.StackTrace != null)
                Writer.WriteElementString("StackTrace", Exception.StackTrace);
            if (Exception.InnerException != null)
                WriteXml(Writer, Exception.InnerException, null, null);
            Writer.WriteEndElement();
        }

        public static string ToString(Exception Exception)
        {
            StringBuilder sb = new StringBuilder();
            for (Exception ex = Exception; ex != null; ex = ex.InnerException)
                sb.AppendFormat("{0}: {1}\r\n{2}\r\n", ex.GetType(), ex.Message, ex.StackTrace);
            return sb.ToString();
        }
    }
}
