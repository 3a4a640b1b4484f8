// Stand-in for HundredMilesSoftware.UltraID3Lib, an ID3 tag library. This small replacement reads
// the ID3v1 tag (the last 128 bytes of the file) for title, artist and album; ID3v2 frames are not
// parsed, so the frame collection stays empty. Not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace HundredMilesSoftware.UltraID3Lib
{
    public enum CommonMultipleInstanceID3v2FrameTypes
    {
        Picture
    }

    public enum PictureTypes
    {
        CoverFront = 1
    }

    public abstract class ID3v2Frame
    {
    }

    public class ID3v23PrivateFrame : ID3v2Frame
    {
        public string OwnerIdentifier { get; set; }
        public byte[] PrivateData { get; set; }
    }

    public class ID3v2PictureFrame : ID3v2Frame
    {
        public Bitmap Picture { get; set; }
        public PictureTypes PictureType { get; set; }
    }

    public class ID3FrameCollection : IEnumerable
    {
        private readonly List<ID3v2Frame> m_Frames = new List<ID3v2Frame>();

        public ID3FrameCollection GetFrames(CommonMultipleInstanceID3v2FrameTypes frameType)
        {
            var result = new ID3FrameCollection();
            foreach (ID3v2Frame frame in m_Frames)
            {
                if (frameType == CommonMultipleInstanceID3v2FrameTypes.Picture && frame is ID3v2PictureFrame)
                {
                    result.m_Frames.Add(frame);
                }
            }
            return result;
        }

        public IEnumerator GetEnumerator()
        {
            return m_Frames.GetEnumerator();
        }
    }

    public class ID3v2Tag
    {
        public ID3FrameCollection Frames { get; } = new ID3FrameCollection();
    }

    public class UltraID3
    {
        public string Title { get; private set; }
        public string Artist { get; private set; }
        public string Album { get; private set; }
        public ID3v2Tag ID3v2Tag { get; } = new ID3v2Tag();

        public void Read(string fileName)
        {
            Title = Artist = Album = null;
            using (FileStream stream = File.OpenRead(fileName))
            {
                if (stream.Length < 128)
                {
                    return;
                }
                byte[] tag = new byte[128];
                stream.Seek(-128, SeekOrigin.End);
                stream.Read(tag, 0, 128);
                if (tag[0] != 'T' || tag[1] != 'A' || tag[2] != 'G')
                {
                    return;
                }
                Title = field(tag, 3);
                Artist = field(tag, 33);
                Album = field(tag, 63);
            }
        }

        private static string field(byte[] i_Tag, int i_Offset)
        {
            string value = Encoding.GetEncoding("ISO-8859-1").GetString(i_Tag, i_Offset, 30);
            return value.TrimEnd('\0', ' ');
        }
    }
}
