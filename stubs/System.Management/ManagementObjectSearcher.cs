// Stand-in for WMI (System.Management), a Windows service that these machines lack. It answers
// only Win32_Processor, from this machine's /proc/cpuinfo, with the members HostingAuth calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        /// <summary>
        /// Identification lines of a processor in /proc/cpuinfo: x86 first, then Arm.
        /// </summary>
        static readonly string[][] IdLines =
        {
            new[] { "vendor_id", "cpu family", "model", "stepping" },
            new[] { "CPU implementer", "CPU variant", "CPU part", "CPU revision" },
        };

        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        /// <summary>
        /// One Win32_Processor object per processor block in /proc/cpuinfo, its ProcessorID made of
        /// that processor's identification values.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            if (!queryString.TrimEnd().EndsWith("From Win32_Processor", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Only Win32_Processor is served: " + queryString);
            }
            var objects = new List<ManagementObject>();
            foreach (string block in File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var lines = block.Split('\n').Where(l => l.Contains(':')).ToLookup(
                    l => l.Substring(0, l.IndexOf(':')).Trim(), l => l.Substring(l.IndexOf(':') + 1).Trim());
                string[] id = IdLines.FirstOrDefault(names => names.All(lines.Contains));
                if (id != null)
                {
                    objects.Add(new ManagementObject(string.Join("-", id.Select(name => lines[name].First()))));
                }
            }
            return new ManagementObjectCollection(objects);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly string processorId;

        internal ManagementObject(string processorId)
        {
            this.processorId = processorId;
        }

        /// <summary>
        /// Win32_Processor's ProcessorID; WMI property names are case-insensitive.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                if (!string.Equals(propertyName, "ProcessorID", StringComparison.OrdinalIgnoreCase))
                {
                    throw new NotSupportedException("Not found: " + propertyName);
                }
                return processorId;
            }
        }
    }
}
