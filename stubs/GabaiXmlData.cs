// Stand-in for the GabaiXmlData library, which can't be had: parses the server's alert feed
// (format in the README) into alerts and machine dependencies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PluginLib;

namespace GabaiXmlData
{
    public delegate bool InterestedInItemDelegate(string sItem);

    /// <summary>
    /// A condition on this machine: met when the file or folder at Path exists.
    /// </summary>
    public class MachDepends
    {
        public string DataId { get; set; }
        public string Path { get; set; }
    }

    public class Alert
    {
        public string DataId { get; set; }
        public string Name { get; set; }
        public string DependsShow { get; set; }
        public string HtmlDesc { get; set; }
        public bool Critical { get; set; }
        public bool Marketing { get; set; }
        public DateTime? Posted { get; set; }
        public DateTime? Updated { get; set; }

        public bool DependenciesMet { get; set; }
        public bool Deleted { get; set; }
        public bool Presented { get; set; }
        public bool Viewed { get; set; }

        public bool UnviewedCritical
        {
            get { return Critical && !Viewed && !Deleted && DependenciesMet; }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Processor
    {
        private XmlReader m_xr;
        private List<Alert> m_lstAlerts = new List<Alert>();
        private List<MachDepends> m_lstMachDepends = new List<MachDepends>();

        public InterestedInItemDelegate InterestedInItemCallback { get; set; }
        public EventLoggerDelegate EventLoggerCallback { get; set; }
        public DateTime PublishDate { get; private set; }

        public List<Alert> AlertsList
        {
            get { return m_lstAlerts; }
        }

        public List<MachDepends> MachDependsList
        {
            get { return m_lstMachDepends; }
        }

        public bool CreateXmlReader(string sXmlData)
        {
            m_xr = XmlReader.Create(new StringReader(sXmlData));
            return true;
        }

        /// <summary>
        /// Reads every element that the callback accepts; false when the data is malformed.
        /// </summary>
        public bool ReadXmlData()
        {
            try
            {
                while (m_xr.Read())
                {
                    if (m_xr.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    if (m_xr.Name == "gabai_data")
                    {
                        PublishDate = ReadDate("pub_date") ?? DateTime.MinValue;
                    }
                    else if (InterestedInItemCallback == null || !InterestedInItemCallback(m_xr.Name))
                    {
                        continue;
                    }
                    else if (m_xr.Name == "machine_depends")
                    {
                        m_lstMachDepends.Add(new MachDepends { DataId = m_xr.GetAttribute("data_id"), Path = m_xr.GetAttribute("path") });
                    }
                    else if (m_xr.Name == "user_alert")
                    {
                        Alert alt = new Alert();
                        alt.DataId = m_xr.GetAttribute("data_id");
                        alt.Name = m_xr.GetAttribute("name");
                        alt.DependsShow = m_xr.GetAttribute("depends_show") ?? "";
                        alt.Critical = m_xr.GetAttribute("critical") == "true";
                        alt.Marketing = m_xr.GetAttribute("marketing") == "true";
                        alt.Posted = ReadDate("posted");
                        alt.Updated = ReadDate("updated");
                        // A subtree reader leaves this one on the alert's end tag for the next Read.
                        using (XmlReader xrAlert = m_xr.ReadSubtree())
                        {
                            xrAlert.Read();
                            alt.HtmlDesc = xrAlert.ReadElementContentAsString();
                        }
                        m_lstAlerts.Add(alt);
                    }
                }
            }
            catch (Exception ex)
            {
                if (EventLoggerCallback != null)
                {
                    EventLoggerCallback(SeverityLevel.SL_ERROR, ex.Message);
                }
                return false;
            }
            return true;
        }

        private DateTime? ReadDate(string sAttribute)
        {
            string sValue = m_xr.GetAttribute(sAttribute);
            return (sValue == null) ? (DateTime?)null : XmlConvert.ToDateTime(sValue, XmlDateTimeSerializationMode.Unspecified);
        }

        public void CloseXmlReader()
        {
            if (m_xr != null)
            {
                m_xr.Close();
                m_xr = null;
            }
        }
    }
}
