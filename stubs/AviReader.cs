// Stand-in for RiffLib's AVI reader, which can't be had: it reads AVI files of uncompressed
// 24- or 32-bit DIB frames (as ffmpeg writes with -c:v rawvideo -pix_fmt bgr24), with only the
// members that the effects library calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace RiffLib
{
    public class AviReader
    {
        private readonly List<long> frameOffsets = new List<long>();
        private readonly List<int> frameSizes = new List<int>();
        private FileStream stream;
        private BinaryReader data;
        private int width, height, bitCount;
        private bool bottomUp;
        private string videoStreamId;

        /// <summary>
        /// Empty when the file opened, else why it could not be read.
        /// </summary>
        public string LastErrorMessage { get; private set; }

        /// <summary>
        /// The frame that the next ReadMovieFrame reads.
        /// </summary>
        public long FrameNumber { get; private set; }

        public Bitmap CurrentBitmap { get; private set; }

        public long FrameCount
        {
            get { return frameOffsets.Count; }
        }

        public AviReader(string fileName)
        {
            LastErrorMessage = string.Empty;
            try
            {
                stream = File.OpenRead(fileName);
                data = new BinaryReader(stream);
                if (ReadFourCC() != "RIFF" || data.ReadInt32() < 4 || ReadFourCC() != "AVI ")
                {
                    throw new InvalidDataException("Not an AVI file.");
                }
                ReadChunks(stream.Length, -1);
                if (bitCount <= 0)
                {
                    throw new InvalidDataException("The AVI file has no video stream.");
                }
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Close();
            }
        }

        /// <summary>
        /// Walks the chunks up to end: the headers of the first video stream, and its frames in
        /// the movi list.
        /// </summary>
        private void ReadChunks(long end, int videoStream)
        {
            int streamNumber = -1;
            while (stream.Position + 8 <= end)
            {
                string id = ReadFourCC();
                int size = data.ReadInt32();
                if (size < 0) throw new InvalidDataException("The AVI file is damaged.");
                long next = stream.Position + size + (size & 1);
                if (id == "LIST")
                {
                    string listType = ReadFourCC();
                    if (listType == "strl") streamNumber++;
                    ReadChunks(Math.Min(next, end), listType == "strl" ? streamNumber : videoStream);
                }
                else if (id == "strh" && ReadFourCC() == "vids" && bitCount == 0)
                {
                    // The next strf chunk is this stream's format.
                    bitCount = -1;
                }
                else if (id == "strf" && bitCount == -1)
                {
                    data.ReadInt32();
                    width = data.ReadInt32();
                    height = data.ReadInt32();
                    data.ReadInt16();
                    bitCount = data.ReadInt16();
                    int compression = data.ReadInt32();
                    if (compression != 0 || (bitCount != 24 && bitCount != 32))
                    {
                        throw new InvalidDataException("Only uncompressed 24- or 32-bit AVI frames can be read.");
                    }
                    bottomUp = height > 0;
                    height = Math.Abs(height);
                    videoStreamId = videoStream.ToString("00");
                }
                else if (videoStreamId != null && id.StartsWith(videoStreamId) && (id.EndsWith("db") || id.EndsWith("dc")))
                {
                    frameOffsets.Add(stream.Position);
                    frameSizes.Add(size);
                }
                stream.Position = next;
            }
        }

        private string ReadFourCC()
        {
            return Encoding.ASCII.GetString(data.ReadBytes(4));
        }

        public void SeekFrame(long frame)
        {
            FrameNumber = frame;
        }

        /// <summary>
        /// Reads the next frame, into CurrentBitmap when makeBitmap is set; false past the end.
        /// </summary>
        public bool ReadMovieFrame(bool makeBitmap)
        {
            if (stream == null || FrameNumber < 0 || FrameNumber >= FrameCount) return false;
            int frame = (int)FrameNumber++;
            if (!makeBitmap) return true;
            int pixelBytes = bitCount / 8;
            int stride = Math.Max(width * pixelBytes, frameSizes[frame] / Math.Max(1, height));
            stream.Position = frameOffsets[frame];
            byte[] pixels = data.ReadBytes(stride * height);
            if (pixels.Length < stride * height) return false;

            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            byte[] row = new byte[width * 4];
            for (int y = 0; y < height; y++)
            {
                int source = (bottomUp ? height - 1 - y : y) * stride;
                for (int x = 0; x < width; x++)
                {
                    Array.Copy(pixels, source + x * pixelBytes, row, x * 4, 3);
                    row[x * 4 + 3] = 255;
                }
                System.Runtime.InteropServices.Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, row.Length);
            }
            bitmap.UnlockBits(bits);
            if (CurrentBitmap != null) CurrentBitmap.Dispose();
            CurrentBitmap = bitmap;
            return true;
        }

        public void Close()
        {
            if (stream != null) stream.Dispose();
            stream = null;
            if (CurrentBitmap != null) CurrentBitmap.Dispose();
            CurrentBitmap = null;
        }
    }
}
