/*
 * Fills a caller-supplied IList with GameInfo entries read from game-list XML, given either a file
 * path or an in-memory byte array. Both loaders clear the list and go through the stream overload
 * of deserialize, which uses a fresh serializer from prepareSerializer each time. They return
 * false on null input or failure, logging all errors except IO errors on the file.
 */
using IxneVia.BL.Interfaces.Games;

namespace IxneVia.Client.BL.Managers.Games
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using IxneVia.Client.CommonUtils.Logging;
    using IxneVia.Client.CommonUtils.SharedFramework;
    using Newtonsoft.Json;

    internal class GameListDeserializer
    {
        static ILogger s_Logger = LogHelper.GetLogger(false);


        /// <summary>
        /// The list is cleared only after the file opens, so a missing or locked file (IOException)
        /// keeps the old contents and returns false without a log; a parse error after clearing
        /// leaves the list empty or partly filled.
        /// </summary>
        public static bool LoadGameList(string filePath, IList list)
        {
            try
            {
                if ((string.IsNullOrEmpty(filePath)) || (list == null))
                {
                    return false;
                }

                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    list.Clear();

                    deserialize(fs, list);

                }

                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (Exception exc)
            {
                s_Logger.LogWarningEx("read gamelist error: " + filePath, exc);
            }

            return false;
        }


        /// <summary>
        /// The list is cleared before parsing, so a parse failure leaves it empty or partly filled;
        /// every exception is logged and returns false.
        /// </summary>
        public static bool LoadGameListFromStream(byte[] xmlStream, IList list)
        {
            try
            {
                if ((xmlStream == null) || (list == null))
                {
                    return false;
                }

                using (MemoryStream ms = new MemoryStream(xmlStream))
                {

                    list.Clear();

                    deserialize(ms, list);

                }

                return true;
            }
            catch (Exception exc)
            {
                s_Logger.LogWarningEx("read gamelist xml stream error", exc);
                return false;
            }
        }

        private static void deserialize(XmlReader reader, IList list)
        {
            using (XmlSerializer serializer = prepareSerializer())
            {
                XmlDocument doc;
                serializer.DeserializeList(reader, list,out doc);
            }
        }
        private static void deserialize(Stream stream, IList list)
        {
            using (XmlSerializer serializer = prepareSerializer())
            {
                XmlDocument doc;
                serializer.DeserializeList(stream, list, out doc);
                CreateJsonFromXml(doc);
            }
        }

        private static void CreateJsonFromXml(XmlDocument doc)
        {
            if (doc == null)
                return;

            try
            {
                var json = JsonConvert.SerializeXmlNode(doc);


            }
            catch
            { }

        }
        /// <summary>
        /// Registers only GameInfo and string, so only those element types can come out of the
        /// list; each call builds a new serializer that the deserialize overloads dispose.
        /// </summary>
        private static XmlSerializer prepareSerializer()
        {
            XmlSerializer serializer = new XmlSerializer(null);
            serializer.Flags = XmlSerializerFlags.EventsDisabled | XmlSerializerFlags.KeepXmlDocument;

            serializer.AddType<GameInfo>();
            serializer.AddType<string>();

            return serializer;
        }
    }
}
