/*
 * Writes XML as indented text straight into a caller's StringBuilder by overriding XmlWriter, with
 * no namespace manager and no well-formedness checks. A stack of node records tracks open
 * elements. Each start tag is left open and its ">" is deferred until a child, text or CDATA
 * arrives. WriteEndElement then emits either " />" or an indented closing tag, depending on
 * whether content was written. Attributes rely on that deferral, so they must be written before
 * any content of their element. Each element starts on a new line, indented two spaces per level.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Mitano.Common
{
    /// <summary>
    /// Per-element record on the writer's stack. indent is the element's depth in spaces.
    /// hasContent, set once a child, text or CDATA is written, chooses between " /&gt;" and a full
    /// closing tag. closed records that the start tag's "&gt;" is already out, so later content
    /// doesn't add another. ns is kept so the closing tag repeats the prefix.
    /// </summary>
    public class node
    {
        public string ns;
        public string localName;
        public bool hasContent;
        public int indent;
        public bool closed;

        public node(string ns, string localName, int indent)
        {
            this.ns = ns;
            this.localName = localName;
            this.indent = indent;
        }
    }

    public class XmlWriterLazy : XmlWriter
    {
        private WriteState writeState;
        private StringBuilder sb;

        /// <summary>
        /// The top is the innermost open element; a WriteEndElement with nothing open makes Pop
        /// throw.
        /// </summary>
        private Stack<node> nodes;
        public bool IncludeNamespace { get; set; }

        public XmlWriterLazy(StringBuilder StringBuilder)
        {
            this.nodes = new Stack<node>();
            this.sb = StringBuilder;
            this.writeState = WriteState.Start;
        }

        /// <summary>
        /// Values shorter than 80 characters become a Value attribute with double quotes changed to
        /// single; longer ones become escaped text content. A null or empty value yields a
        /// self-closing element, e.g. ("Name", "") gives &lt;Name /&gt;, while ("Name", "Bob")
        /// gives &lt;Name Value="Bob" /&gt;. base.WriteStartElement routes to the three-argument
        /// override below with a null prefix and namespace.
        /// </summary>
        public void WriteElementOrAttribute(String Name, String Value)
        {
            base.WriteStartElement(Name);
            if (!String.IsNullOrEmpty(Value))
                if (Value.Length < 80)
                    WriteAttributeString("Value", Value.Replace("\"", "'"));
                else
                    WriteString(Value);
            WriteEndElement();
        }


        /// <summary>
        /// With an open parent whose "&gt;" is still pending, this first writes "&gt;" and then the
        /// new tag on its own line two spaces deeper, e.g. a parent at indent 0 gives "&gt;\n
        /// &lt;Child". Marking the parent hasContent makes it end with a full closing tag instead
        /// of " /&gt;".
        /// </summary>
        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            node n = null;
            if (nodes.Count > 0)
            {
                n = nodes.Peek();
                n.hasContent = true;
            }

            node newNode = new node(ns, localName, (n == null) ? 0 : n.indent + 2);
            nodes.Push(newNode);

            writeState = WriteState.Element;
            sb.AppendFormat("{0}{1}<{2}{3}", (n == null || n.closed) ? "" : ">", indents(newNode), incNs(ns), localName);

            if (n != null)
                n.closed = true;
        }


        /// <summary>
        /// An element with no content finishes its still-open start tag as " /&gt;". Otherwise the
        /// closing tag goes on its own line at the element's indent, e.g. "\n&lt;/Root&gt;".
        /// </summary>
        public override void WriteEndElement()
        {
            node n = nodes.Pop();

            if (n.hasContent)
                sb.AppendFormat("{0}</{1}{2}>", indents(n), incNs(n.ns), n.localName);
            else
                sb.Append(" />");
            n.closed = true;
        }

        /// <summary>
        /// Appends name=" right after the open start tag; the value arrives through WriteString
        /// while writeState is Attribute.
        /// </summary>
        public override void WriteStartAttribute(string prefix, string localName, string ns)
        {
            writeState = WriteState.Attribute;
            sb.AppendFormat(" {0}{1}=\"", incNs(ns), localName);
        }

        public override void WriteEndAttribute()
        {
            sb.Append("\"");
            writeState = WriteState.Element;
        }


        /// <summary>
        /// Null or empty text writes nothing and leaves hasContent unset, so the element can still
        /// close as " /&gt;". For element content, text "a\nb" inside an element at indent 2 gives
        /// "&gt;\n    a\n    b".
        /// </summary>
        public override void WriteString(string text)
        {
            if (String.IsNullOrEmpty(text))
                return;

            // Inside an attribute "&" and "<" are escaped and double quotes become single, so the
            // value cannot end the attribute early.
            if (writeState == WriteState.Attribute)
            {
                sb.AppendFormat("{0}", text.Replace("&", "&amp;").Replace("<", "&lt;").Replace("\"", "'"));
                return;
            }

            node n = nodes.Peek();
            n.hasContent = true;
            // "&" and "<" are escaped; each newline is replaced by a newline plus the text's indent
            // so multiline text stays aligned.
            sb.AppendFormat("{0}{1}{2}", n.closed ? "" : ">", indents(n, 2), text.Replace("&", "&amp;").Replace("<", "&lt;").Replace("\n",indents(n,2)));
            n.closed = true;
        }

        public override void WriteCData(string text)
        {
            node n = nodes.Peek();
            n.hasContent = true;
            // As in WriteString, a CDATA written as the first content of an element closes its
            // start tag first.
            sb.AppendFormat("{0}{1}<![CDATA[{2}]]>", n.closed ? "" : ">", indents(n, 2), text);
            n.closed = true;
        }

        /// <summary>
        /// The output is already in the StringBuilder, so Close only reports WriteState.Closed.
        /// </summary>
        public override void Close()
        {
            writeState = WriteState.Closed; 
        }
        
        public override void Flush()
        {
        }

        public override string LookupPrefix(string ns)
        {
            return "";
        }

        public override void WriteBase64(byte[] buffer, int index, int count)
        {
        }

        public override void WriteCharEntity(char ch)
        {
        }

        public override void WriteChars(char[] buffer, int index, int count)
        {
        }

        public override void WriteComment(string text)
        {
        }

        public override void WriteDocType(string name, string pubid, string sysid, string subset)
        {
        }

        public override void WriteEndDocument()
        {
        }

        public override void WriteEntityRef(string name)
        {
        }
        
        public override void WriteFullEndElement()
        {
        }

        public override void WriteProcessingInstruction(string name, string text)
        {
        }

        /// <summary>
        /// Appends data as is, without escaping and without closing a pending start tag.
        /// </summary>
        public override void WriteRaw(string data)
        {
            sb.Append(data);
        }

        public override void WriteRaw(char[] buffer, int index, int count)
        {
            sb.Append(buffer, index, count);
        }

        public override void WriteStartDocument(bool standalone)
        {
        }

        public override void WriteStartDocument()
        {
        }

        public override WriteState WriteState
        {
            get { return writeState; }
        }

        public override void WriteSurrogateCharEntity(char lowChar, char highChar)
        {
        }

        /// <summary>
        /// Any whitespace string becomes a single space.
        /// </summary>
        public override void WriteWhitespace(string ws)
        {
            sb.Append(" ");
        }


        /// <summary>
        /// With IncludeNamespace, the ns argument itself is written before a colon rather than a
        /// looked-up prefix, e.g. ns "x" with "Item" gives "x:Item". A null or empty ns gives no
        /// prefix either way.
        /// </summary>
        private string incNs(string ns)
        {
            // Some XML consumers prefer elements without a namespace prefix,
            // finding just the element rather than the ns:element
            return (this.IncludeNamespace ? string.Format("{0}{1}", ns, string.IsNullOrEmpty(ns) ? "" : ":") : "");
        }

        /// <summary>
        /// Returns a newline followed by n.indent spaces, e.g. indent 4 gives "\n    ".
        /// </summary>
        private string indents(node n)
        {
            return n.indent == 0 ? "\n" : string.Format("\n{0}", new String(' ', n.indent));
        }

        /// <summary>
        /// Same as the overload above, but plus extra spaces deeper; text and CDATA pass 2 so
        /// content sits one level inside its element.
        /// </summary>
        private string indents(node n, int plus)
        {
            return n.indent + plus == 0 ? "\n" : string.Format("\n{0}", new String(' ', n.indent + plus));
        }
    }
}
