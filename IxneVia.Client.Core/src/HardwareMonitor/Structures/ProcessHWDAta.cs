/*
 * Reads one process's hardware record from a memory-mapped buffer written in a fixed binary
 * layout. Deserialize takes a start offset and returns the offset just past the record, so callers
 * can read records back to back. An array with no positive CPU or GPU samples, or no entry whose
 * check passes for network data, is left null.
 */
using Newtonsoft.Json;
using System;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace IxneVia.Client.Core.HardwareMonitor.Structures
{
    public class ProcessHWData
    {
        /// <summary>
        /// One static buffer serves every call and is sized to the 120-byte name field.
        /// </summary>
        private static byte[] kProcessNameBuffer = new byte[kProcessNameSize];
        private const int kProcessNameSize = 120;
        [JsonProperty("pname")]
        public string Name { get; private set; }

        [JsonProperty("pid")]
        public uint PID { get; private set; }

        [JsonProperty("hash")]
        public int FullPathHash { get; private set; }

        [JsonProperty("time")]
        public long StartTime { get; private set; }

        [JsonProperty("cpu")]
        public int[] CPU { get;  private set; }

        [JsonProperty("net")]
        public Networkdata[] Network { get;  private set; }

        [JsonProperty("gpu")]
        public int[] GPU { get; private set; }

        public static int Deserialize(MemoryMappedViewAccessor stream, int offset, out ProcessHWData data)
        {
            data = new ProcessHWData();
            //Process Name
            stream.ReadArray(offset, kProcessNameBuffer, 0, kProcessNameSize);
            offset += kProcessNameSize;
            // The name field is UTF-16, so 120 bytes hold up to 60 characters; the trailing NUL
            // padding is trimmed.
            data.Name = Encoding.Unicode.GetString(kProcessNameBuffer).Trim('\0');

            data.PID = stream.ReadUInt32(offset);    //pid
            offset += sizeof(uint);

            data.FullPathHash = stream.ReadInt32(offset);    //module Path hash
            offset += sizeof(int);

            // The stored start time is scaled by 1000 before it is kept.
            data.StartTime = stream.ReadInt64(offset) * 1000;    //start_time
            offset += sizeof(long);

            // This single count sets the length of both the CPU array and the network array that
            // follows it.
            int arraySize = stream.ReadInt32(offset);  //arrays size
            offset += sizeof(int);
            if (arraySize > 0)
            {
                // Process CPU data
                var cpuData = new int[arraySize];
                var haveCPU = false;
                for (int i = 0; i < arraySize; i++)
                {
                    cpuData[i] = stream.ReadInt32(offset);
                    offset += sizeof(int);
                    haveCPU |= cpuData[i] > 0;
                }

                //set cpu data only if not all the data is zero
                if (haveCPU)
                    data.CPU = cpuData;

                // Process network data
                var networkData = new Networkdata[arraySize];
                var haveNW = false;
                for (int i = 0; i < arraySize; i++)
                {
                    Networkdata nwy;
                    stream.Read(offset, out nwy);
                    networkData[i] = nwy;
                    // The offset moves by a fixed 16 bytes per entry, so the layout assumes each
                    // Networkdata occupies exactly that size.
                    offset += 16;
                    haveNW |= (nwy.receive != 0 || nwy.receive != 0);
                }
                if (haveNW)
                    data.Network = networkData;
            }
            //process GPU data
            var gpuArraySize = stream.ReadInt32(offset);
            offset += 4;
            if (gpuArraySize != 0)
            {
                var haveGPU = false;
                var gpuData = new int[gpuArraySize];
                for (int i = 0; i < gpuArraySize; i++)
                {
                    gpuData[i] = stream.ReadInt32(offset);
                    offset += sizeof(int);
                    haveGPU |= gpuData[i] > 0;
                }
                if (haveGPU)
                    data.GPU = gpuData;
            }
            // Example with 2 CPU/network entries and 1 GPU entry: 120 + 4 + 4 + 8 + 4 = 140 header
            // bytes, then 8 for CPU, 32 for network, 4 for the GPU count and 4 for GPU data,
            // ending 188 bytes past the start offset.
            return offset;
        }

    }
}
