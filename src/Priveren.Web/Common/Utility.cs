namespace Priveren.Web.Common
{
    using System;
    using System.Globalization;
    using System.Security;
    using System.Text;
    using MimeKit;
    using MimeKit.Utils;

    /// <summary>
    /// Text helpers shared by the client pages.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Encodes the characters that are reserved in XML.
        /// </summary>
        public static string XMLEncode(string text)
        {
            return SecurityElement.Escape(text);
        }

        /// <summary>
        /// Escapes a text so that it can stand inside a '...' or "..." JavaScript string in a script block.
        /// </summary>
        public static string HandleJavascriptReservedChars(string text)
        {
            return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"")
                .Replace("\r", "\\r").Replace("\n", "\\n").Replace("</", "<\\/");
        }

        /// <summary>
        /// Encodes the words of a text that are not plain ASCII as RFC 2047 encoded words in the given charset.
        /// </summary>
        public static string EncodeWord(string text, string charset)
        {
            foreach (char c in text)
            {
                if (c > 127)
                {
                    return Encoding.ASCII.GetString(Rfc2047.EncodeText(FormatOptions.Default, Encoding.GetEncoding(charset), text));
                }
            }
            return text;
        }

        /// <summary>
        /// Reduces a typed e-mail address to the address itself: "Name &lt;a@b&gt;" gives a@b.
        /// </summary>
        public static string RefineEmailAddress(string address)
        {
            address = address.Trim();
            int start = address.LastIndexOf('<');
            int end = address.LastIndexOf('>');
            if (start != -1 && end > start)
            {
                address = address.Substring(start + 1, end - start - 1);
            }
            return address.Trim(' ', '"', '\'');
        }

        /// <summary>
        /// Splits "Last, First" or "First Last" into its first and last name; a single word is a first name.
        /// </summary>
        public static void SplitName(string name, ref string firstName, ref string lastName)
        {
            name = name.Trim();
            int comma = name.IndexOf(',');
            int space = name.LastIndexOf(' ');
            if (comma != -1)
            {
                lastName = name.Substring(0, comma).Trim();
                firstName = name.Substring(comma + 1).Trim();
            }
            else if (space != -1)
            {
                firstName = name.Substring(0, space).Trim();
                lastName = name.Substring(space + 1);
            }
            else
            {
                firstName = name;
                lastName = string.Empty;
            }
        }

        /// <summary>
        /// Turns the line breaks of a text into HTML line breaks.
        /// </summary>
        public static string GetHTMLString(string text)
        {
            return text.Replace("\r\n", "\n").Replace("\n", "<br>");
        }

        /// <summary>
        /// Decodes the RFC 2047 encoded words of a header text.
        /// </summary>
        public static string DecodeText(string text)
        {
            return Rfc2047.DecodeText(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Decodes an IMAP folder name in modified UTF-7 (RFC 3501): "&amp;AOQ-" is "ä", "&amp;-" is "&amp;".
        /// </summary>
        public static string DecodeModBase64Text(string text)
        {
            StringBuilder decoded = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                int end = text[i] == '&' ? text.IndexOf('-', i) : -1;
                if (end == -1)
                {
                    decoded.Append(text[i]);
                    continue;
                }
                string base64 = text.Substring(i + 1, end - i - 1).Replace(',', '/');
                if (base64.Length == 0)
                {
                    decoded.Append('&');
                }
                else
                {
                    base64 = base64.PadRight((base64.Length + 3) / 4 * 4, '=');
                    decoded.Append(Encoding.BigEndianUnicode.GetString(Convert.FromBase64String(base64)));
                }
                i = end;
            }
            return decoded.ToString();
        }

        /// <summary>
        /// Removes a leading node such as "email/" from a folder path.
        /// </summary>
        public static string RemoveEmailNode(string folder, string node)
        {
            return folder.StartsWith(node, StringComparison.OrdinalIgnoreCase) ? folder.Substring(node.Length) : folder;
        }

        /// <summary>
        /// Gets a script block that sets a property of an element, e.g. SetStyle("div", "style.display", "none").
        /// </summary>
        public static string SetStyle(string elementId, string property, string value)
        {
            return string.Format("<script type=\"text/javascript\">document.getElementById('{0}').{1} = '{2}';</script>",
                elementId, property, HandleJavascriptReservedChars(value));
        }

        /// <summary>
        /// Tells whether a text is a number.
        /// </summary>
        public static bool IsNumeric(string text)
        {
            decimal number;
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number);
        }
    }
}
