/*
 * Stores one email item as a line-based text file and rebuilds it from one. Save writes a version
 * line, then retry count, subdirectory, target, attachment options, sender and subject one per
 * line, with the message last. The file constructor reads these back in the same order, so the two
 * methods must change together.
 */
using System;
using System.IO;

namespace IxneVia.Client.CommonUtils.Logging
{
    public class EmailItem
    {
        private const string k_Version = "1.0";

        public string SubDir { get; set; }
        public eLogSenderTarget Target { get; set; }
        public eLogAttachmentOptions AttachmentOptions { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public int RetryCount { get; set; }
        public string From { get; set; }
        public string ImageAttachment { get; set; }

        public EmailItem()
        {
            RetryCount = 1;
        }

        public EmailItem(string i_Filename)
        {
            using (StreamReader sr = new StreamReader(i_Filename))
            {
                // Skips the version line written by Save; its value is never checked.
                sr.ReadLine();
                RetryCount = Convert.ToInt32(sr.ReadLine());
                SubDir = sr.ReadLine();
                Target = (eLogSenderTarget)Enum.Parse(typeof(eLogSenderTarget), sr.ReadLine());
                string attachment = sr.ReadLine();
                int temp;
                // The attachment options line may hold a number or an enum name; Save writes the
                // enum's ToString text.
                if (int.TryParse(attachment, out temp))
                {
                    AttachmentOptions = (eLogAttachmentOptions)Convert.ToInt32(temp);
                }
                else
                {
                    AttachmentOptions = (eLogAttachmentOptions)Enum.Parse(typeof(eLogAttachmentOptions), attachment);
                }

                From = sr.ReadLine();
                Subject = sr.ReadLine();
                // Message comes last so it can span several lines; everything left in the file is
                // taken.
                Message = sr.ReadToEnd();
                sr.Close();
            }
        }

        public void Save(string i_FullPath)
        {
            using (StreamWriter sw = new StreamWriter(i_FullPath))
            {
                sw.WriteLine(k_Version);
                sw.WriteLine(RetryCount);
                sw.WriteLine(SubDir);
                sw.WriteLine(Target);
                sw.WriteLine(AttachmentOptions);
                sw.WriteLine(From);
                sw.WriteLine(Subject);
                sw.WriteLine(Message);
                sw.Flush();
                sw.Close();
            }
        }
    }
}
