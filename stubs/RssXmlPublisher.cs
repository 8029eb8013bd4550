// Stand-in for PluginLib's RSS publisher, which can't be had: writes a plain RSS 2.0 file.
using System;
using System.Collections.Generic;
using System.Xml;

namespace PluginLib
{
    public class RssXmlPublisher
    {
        private DateTime m_dtPublished;
        private string m_sFilePath;
        private XmlWriter m_xw;

        public RssXmlPublisher(DateTime dtPublished, string sFilePath)
        {
            m_dtPublished = dtPublished;
            m_sFilePath = sFilePath;
        }

        public void BeginPublishing(string sGenerator, string sVersion, string sTitle, string sDescription)
        {
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Indent = true;
            m_xw = XmlWriter.Create(m_sFilePath, xws);
            m_xw.WriteStartElement("rss");
            m_xw.WriteAttributeString("version", "2.0");
            m_xw.WriteStartElement("channel");
            m_xw.WriteElementString("title", sTitle);
            m_xw.WriteElementString("description", sDescription);
            m_xw.WriteElementString("generator", sGenerator + " " + sVersion);
            m_xw.WriteElementString("lastBuildDate", m_dtPublished.ToUniversalTime().ToString("r"));
        }

        public void WriteChannelItem(string sTitle, Dictionary<string, string> dictAttribs)
        {
            m_xw.WriteStartElement("item");
            foreach (KeyValuePair<string, string> kvp in dictAttribs)
            {
                m_xw.WriteAttributeString(kvp.Key, kvp.Value);
            }
            m_xw.WriteElementString("title", sTitle);
            m_xw.WriteEndElement();
        }

        public void EndPublishing()
        {
            m_xw.WriteEndElement();
            m_xw.WriteEndElement();
            m_xw.Close();
        }
    }
}
