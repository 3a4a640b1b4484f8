/*
 * Parses a full hardware snapshot from a memory-mapped buffer: a total record, then a
 * count-prefixed array of per-process records, then a count-prefixed table that maps path hashes
 * to module paths. Each ProcessHWData.Deserialize call returns the offset where the next read
 * starts, so the sections must be read in this order. After parsing, it logs and sends an
 * analytics counter naming any of CPU, GPU or network data that no process supplied.
 */
using Newtonsoft.Json;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Leveldb;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.HardwareMonitor.DB;
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace IxneVia.Client.Core.HardwareMonitor.Structures
{
    public class ProcessesData
    {
        private const int kProcessFullPathSize = 520; //260 * sizeof(Char)

        /// <summary>
        /// Total hardware data for the described game
        /// </summary>
        [JsonProperty("total")]
        public ProcessHWData TotalInfo { get; private set; }
        /// <summary>
        /// Hardware data per process related to the described game
        /// </summary>
        [JsonProperty("process")]
        public ProcessHWData[] Process { get; private set; }

        /// <summary>
        /// paths to the process module
        /// </summary>
        [JsonProperty("path_table")]
        public Dictionary<int, string> ProcessFilePathTable { get; private set; }

        [JsonProperty("gpid")]
        public uint GameProcessId { get; set; }

        public static ProcessesData Deserialize(MemoryMappedViewAccessor stream)
        {
            int offset = 0;
            var data = new ProcessesData();
            //Total HW data
            ProcessHWData processHWDataTemp;
            // The total record sits outside the process array and does not feed the CPU, GPU and
            // network flags.
            offset = ProcessHWData.Deserialize(stream, offset, out processHWDataTemp);
            data.TotalInfo = processHWDataTemp;
            //process array size
            int arraySize = stream.ReadInt32(offset);   //process array
            offset += sizeof(int);
            bool haveCpu = false;
            bool haveGPU = false;
            bool haveNetwork = false;
            if (arraySize > 0)
            {
                var processes = new ProcessHWData[arraySize];
                for (int i = 0; i < arraySize; i++)
                {
                    offset = ProcessHWData.Deserialize(stream, offset, out processHWDataTemp);
                    processes[i] = processHWDataTemp;
                    // Each flag becomes true as soon as any single process has that kind of data.
                    haveCpu |= (processHWDataTemp.CPU != null);
                    haveGPU |= (processHWDataTemp.GPU != null);
                    haveNetwork |= (processHWDataTemp.Network != null);
                }
                data.Process = processes;
            }
            var pathArraySize = stream.ReadInt32(offset);   //path array size
            offset += sizeof(int);
            if (pathArraySize > 0)
            {
                var buffer = new byte[kProcessFullPathSize];
                Dictionary<int, string> filePathList = new Dictionary<int, string>();
                for (int i = 0; i < pathArraySize; i++)
                {
                    // Each path entry is a 4-byte hash followed by a fixed 520-byte UTF-16 field,
                    // 524 bytes in all, and the same buffer is reused for every entry.
                    var pathHash = stream.ReadInt32(offset);    //module Path hash
                    offset += sizeof(int);
                    //Process full path
                    stream.ReadArray(offset, buffer, 0, kProcessFullPathSize);
                    var filePath = Encoding.Unicode.GetString(buffer).Trim('\0');
                    // A path that begins with a backslash is treated as a device path and
                    // converted by FileUtils.FromDevicePath; if the conversion throws, the raw
                    // path is kept.
                    if (filePath.StartsWith(@"\"))
                    {
                        try
                        {
                            //https://stackoverflow.com/questions/13745015/recovering-a-path-from-a-device-path
                            filePath = FileUtils.FromDevicePath(filePath);
                        }
                        catch { }
                    }
                    offset += kProcessFullPathSize;
                    // A repeated hash overwrites the path stored earlier.
                    filePathList[pathHash] = filePath;
                }
                data.ProcessFilePathTable = filePathList;
            }
            // With no process records every flag is false, so all three kinds are reported as
            // missing.
            ReportMissingData(haveCpu, haveGPU, haveNetwork);
            return data;
        }

        private static void ReportMissingData(bool cpu, bool gpu, bool network)
        {
            // Returns early only when all three kinds of data are present.
            if (cpu && gpu && network)
                return;
            try
            {
                LogHelper.GetLogger().LogWarning("Report missing hw data (cpu: {0} net: {1} gpu: {2}", cpu, network, gpu);
                // Keys and values are the same short names, one entry per missing kind; for
                // example, only "gpu" is added when CPU and network data were seen.
                var missing = new Dictionary<string, string>();
                if (!cpu)
                    missing.Add("cpu", "cpu");
                if (!network)
                    missing.Add("net", "net");
                if (!gpu)
                    missing.Add("gpu", "gpu");
                LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.MissingHWPerformanceData,1, missing);
            }
            catch (Exception ex)
            {
                // Reporting must not break parsing, so failures are logged, and a failure of the
                // logger itself is also swallowed.
                try
                {
                    LogHelper.GetLogger().LogWarningEx("error reporting missing performance data", ex);
                }
                catch { }
            }
        }
    }
}
