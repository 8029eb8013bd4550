// Stand-in for the FilterLib library, which can't be had: checks an alert's dependencies
// against this machine.
using System.Collections.Generic;
using System.IO;
using GabaiXmlData;
using PluginLib;

namespace FilterLib
{
    public class FilterDepends
    {
        public EventLoggerDelegate EventLoggerCallback { get; set; }

        /// <summary>
        /// sDependsShow lists machine_depends ids separated by spaces. All must be met; an empty
        /// list is met, an unknown id is not.
        /// </summary>
        public bool CheckDepends(string sDependsShow, Dictionary<string, MachDepends> dictMachDepends)
        {
            foreach (string sId in sDependsShow.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                MachDepends md;
                if (!dictMachDepends.TryGetValue(sId, out md))
                {
                    if (EventLoggerCallback != null)
                    {
                        EventLoggerCallback(SeverityLevel.SL_WARNING, "Unknown machine_depends id: " + sId);
                    }
                    return false;
                }
                if (!File.Exists(md.Path) && !Directory.Exists(md.Path))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
