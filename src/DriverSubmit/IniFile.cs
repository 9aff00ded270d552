using System;
using System.IO;

namespace DriverSubmit
{
    /// <summary>
    /// Reads a Windows-style INI file: [section] lines, then key=value lines.
    /// </summary>
    public class IniFile
    {
        public string m_strPath;

        public IniFile(string strPath)
        {
            m_strPath = strPath;
        }

        /// <summary>
        /// Returns the value of key in section, or strDefault when the file or the key is missing.
        /// Section and key names ignore case.
        /// </summary>
        public string IniReadValue(string strSection, string strKey, string strDefault)
        {
            if (!File.Exists(m_strPath))
            {
                return strDefault;
            }

            string strCurrent = "";
            foreach (string strRaw in File.ReadAllLines(m_strPath))
            {
                string strLine = strRaw.Trim();
                if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                {
                    strCurrent = strLine.Substring(1, strLine.Length - 2).Trim();
                    continue;
                }

                int nPos = strLine.IndexOf('=');
                if (nPos > 0 && string.Equals(strCurrent, strSection, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(strLine.Substring(0, nPos).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
                {
                    return strLine.Substring(nPos + 1).Trim();
                }
            }

            return strDefault;
        }
    }
}
