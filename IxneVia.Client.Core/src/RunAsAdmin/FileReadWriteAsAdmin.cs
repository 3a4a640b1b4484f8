/*
 * Reads or writes one text file described by a FileReadWriteConfig. StartTask checks the single
 * config argument and hands it to StartOnUpdater. DoWork receives that config as JSON, performs
 * the read or write with the base class's Encoding, and reports the outcome through SetResult.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace IxneVia.Client.Core.RunAsAdmin
{
    public class FileReadWriteAsAdmin : RunAsAdminBase
    {
        public enum AccessType
        {
            Read,
            Write
        }

        public class FileReadWriteConfig
        {
            public AccessType AccessType { get; set; }
            public string Path { get; set; }
            public string Content { get; set; }
        }

        public override bool DoWork(string i_ConfigFileContents)
        {
            try
            {

                FileReadWriteConfig args;

                try
                {
                    args = JsonConvert.DeserializeObject<FileReadWriteConfig>(i_ConfigFileContents);
                }
                catch
                {
                    SetResult(false, null, "Failed to deserialize config file.");
                    return false;
                }

                // DeserializeObject can return null without throwing, for example for the JSON
                // literal null, so this is checked apart from the parse failure above.
                if (args == null)
                {
                    SetResult(false, null, "Failed to deserialize config file.");
                    return false;
                }

                // Any AccessType other than Read takes the write path, including a numeric value
                // that matches no enum member.
                if (args.AccessType == AccessType.Read)
                {
                    try
                    {
                        string strRet = File.ReadAllText(args.Path, Encoding);
                        SetResult(true, strRet, "");
                        return true;
                    }
                    catch (Exception ex)
                    {
                        SetResult(false, null, ex.Message);
                        return false;
                    }
                }
                else
                {
                    try
                    {
                        // The parent directory is created when missing, so a write into a new
                        // folder succeeds. CreateDirectory also builds any missing ancestor
                        // folders.
                        FileInfo fi = new FileInfo(args.Path);
                        if (!Directory.Exists(fi.DirectoryName))
                        {
                            Directory.CreateDirectory(fi.DirectoryName);
                        }
                        // A null Content writes an empty file rather than failing, and an existing
                        // file is overwritten.
                        File.WriteAllText(args.Path, args.Content ?? "", Encoding);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        SetResult(false, null, ex.Message);
                        return false;
                    }

                }
            }
            catch (Exception ex)
            {
                SetResult(false, null, ex.Message);
                return false;
            }
        }

        public override bool StartTask(bool i_TriggerUacIfRelevant, ODKv2API.eEncoding i_Encoding, params object[] i_Params)
        {
            // Exactly one argument is accepted, and it must be a FileReadWriteConfig. Anything
            // else returns false before any work starts.
            if (i_Params.Length != 1) { return false; }

            FileReadWriteConfig config = i_Params[0] as FileReadWriteConfig;
            if (config == null) { return false; }

            // A read of a file that does not exist is rejected here, before any request is made.
            // Writes skip this check because DoWork creates the file.
            if (config.AccessType == AccessType.Read && !File.Exists(config.Path))
            {
                return false;
            }

            return StartOnUpdater(config, i_TriggerUacIfRelevant, i_Encoding);

        }
    }
}
