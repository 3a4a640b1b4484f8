/*
 * File helpers shared by the sequence and sound descriptions. AddFileToDictionaryIfValidFormat
 * filters a directory listing down to files named stem, optional underscore, integer and the
 * expected extension, and it keys the loaded content by that integer. LoadAlternativeMp3SoundBytes
 * and the image-sequence loader both feed it candidates from a stem-prefixed Directory.GetFiles
 * search. Byte loading returns null instead of throwing.
 */
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxneVia.Client.BL.Skins.Framework
{
    public static class SkinHelpers
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        public delegate T LoadFileDelegate<T>(string i_FilePath);

        /// <summary>
        /// Strips everything from the last dot on, e.g. "Frame_01.png" becomes "Frame_01" and
        /// "a.b.c" becomes "a.b". Unlike Path, it ignores directory separators, so callers pass
        /// bare file names.
        /// </summary>
        public static string GetFileNameWithoutExtensionFaster(string i_FileName)
        {
            if (i_FileName == null)
                return null;
            
            int lastIndexOfDot = i_FileName.LastIndexOf('.');
            if(lastIndexOfDot == -1)
                return i_FileName;
            
            return i_FileName.Substring(0, lastIndexOfDot);
        }

        /// <summary>
        /// The main file, whose stem has no number, fails the length check and is never counted
        /// among the alternatives. Returns an empty collection when the directory is missing.
        /// </summary>
        public static IEnumerable<List<byte>> LoadAlternativeMp3SoundBytes(string i_FileName, string i_DirectoryPath)
        {
            var alternativeSoundsBytes = new Dictionary<int, List<byte>>();
            
            // arrange the alternatives numerically
            if (Directory.Exists(i_DirectoryPath))
            {
                string expectedFileNameWithoutExtension = Path.GetFileNameWithoutExtension(i_FileName);
                string expectedFileNameExtension = Path.GetExtension(i_FileName);

                // Include files with or without the underscore, e.g. both InGameCounterClosed_00.png and InGameCounterClosed00.png
                foreach (string filePath in Directory.GetFiles(i_DirectoryPath, expectedFileNameWithoutExtension + "*"))
                {
                    AddFileToDictionaryIfValidFormat(alternativeSoundsBytes, filePath,
                        expectedFileNameWithoutExtension, expectedFileNameExtension, (i_FilePath) => {
                            return LoadByteListFromPathOrDefault(i_FilePath);
                        });
                }
            }
            return alternativeSoundsBytes.Values;
        }

        public static List<byte> LoadByteListFromPathOrDefault(string i_Path)
        {
            List<byte> byteList = null;
            byte[] byteArray = loadByteArrayFromPathOrDefault(i_Path);
            if (byteArray != null)
            {
                byteList = byteArray.ToList();
            }
            return byteList;
        }

        /// <summary>
        /// Returns null both for a missing file and for one that exists but can't be read; the
        /// latter is logged as a warning with its path.
        /// </summary>
        private static byte[] loadByteArrayFromPathOrDefault(string i_Path)
        {
            byte[] bytes = null;
            if (File.Exists(i_Path))
            {
                // important to have it in a Try catch, in case we don't have permissions to access the file
                try
                {
                    bytes = File.ReadAllBytes(i_Path);
                }
                catch (Exception e)
                {
                    s_Logger.LogWarning("Bad file", i_Path, e.ToString());
                }
            }
            return bytes;
        }

        /// <summary>
        /// Example with stem Counter and extension .png: Counter_07.png is added under 7 and
        /// Counter3.png under 3. Counter.png fails the length check, CounterOpen.png fails parsing,
        /// and Counter_1.PNG fails because the extension comparison is case-sensitive.
        /// </summary>
        public static void AddFileToDictionaryIfValidFormat<T>(Dictionary<int, T> i_Dictionary, string i_FilePath,
            string i_ExpectedFileNameWithoutExtension, string i_ExpectedFileNameExtension, LoadFileDelegate<T> i_LoadFile)
        {
            string fileName = Path.GetFileName(i_FilePath);
            string fileNameWithoutExtension = GetFileNameWithoutExtensionFaster(fileName);

            // make sure the format is as clear as expected, just one more character then the ExpectedFileNameWithoutExtension, and the expected file extension
            if (fileNameWithoutExtension.Length <= i_ExpectedFileNameWithoutExtension.Length ||
                Path.GetExtension(fileName) != i_ExpectedFileNameExtension)
            {
                return;
            }

            int indexOfNumberString = i_ExpectedFileNameWithoutExtension.Length;
            // allow an underscore to be added
            if (fileNameWithoutExtension[i_ExpectedFileNameWithoutExtension.Length] == '_')
            {
                indexOfNumberString++;
            }

            if (!Int32.TryParse(fileNameWithoutExtension.Substring(indexOfNumberString), out int number))
                return;

            // A number already present keeps its first file, and the loader is not called for the
            // duplicate.
            if (i_Dictionary.ContainsKey(number))
                return;

            i_Dictionary[number] = i_LoadFile(i_FilePath);
        }
    }
}
