/*
 * Pairs a match flag with an index; it has no behaviour.
 */
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Xsl;
using Mitano.Model;

namespace Mitano.Forms
{
  class FindRow
    {
        internal bool match;
            internal int index;
    }
}
