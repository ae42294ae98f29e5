/*
 * Turns an image file into WPF BitmapSource frames with one delay value each, and can animate them
 * on an ImageBrush. The constructor loads all frames through System.Drawing. GetFrame hands them
 * out in a loop, and SetAnime drives it from a DispatcherTimer whose interval is reset after each
 * frame, while Pause, Play and Stop act on that timer and Dispose stops it and drops the frames.
 * LoadProperty, MakeFrames and MakeFrame form a separate path that reads positions from the raw
 * file bytes and composes smaller frames onto a full-size canvas, and two static helpers convert
 * between System.Drawing bitmaps and BitmapSource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Threading;

namespace BlueStickyNote {
    public class AnimatedGif {
        int[] delay;
        Point[] pos;
        Point[] size;
        byte[][] frame_byte;
        BitmapSource[] frames;
        GifBitmapDecoder gif;
        int index;
        ImageBrush ibrush;
        DispatcherTimer anime_timer;

        public AnimatedGif(string path) {
            MakeFramesByImage(path);
        }

        public BitmapSource GetImg() {
            // Frame 0 is the still image for both single-frame and animated files.
            return frames[0];              
        }

        public Frame GetFrame() {
            // Returns the frame at the current index and then advances it, wrapping to 0; with
            // three frames successive calls give 0, 1, 2, 0.
            int tIndex = index;
            index++;
            if(index >= frames.Length) {
                index = 0;
            }
            return new Frame { frame = frames[tIndex],delay=delay[tIndex] };
        }

        /* アニメーションがあるかを返す */
        public bool IsAnimeGif() {
            return frames.Length > 1;
        }

        /* Bindingして自動でアニメ */
        public void SetAnime(ImageBrush ibrush) {
            // A single-frame image gets no timer, so Pause, Play and Stop do nothing for it.
            if (!IsAnimeGif()) return;
            this.ibrush = ibrush;
            anime_timer = new DispatcherTimer();
            // One tick, so the first frame appears almost at once; each tick then sets the wait to
            // the shown frame's delay times 10 ms, e.g. a delay of 8 keeps that frame for 80 ms.
            anime_timer.Interval = new TimeSpan(1);
            anime_timer.Tick += (o, e) => {
                Frame f = GetFrame();
                ibrush.ImageSource = f.frame;
                anime_timer.Interval = new TimeSpan(0, 0, 0, 0, f.delay*10);
            };
            anime_timer.Start();
        }

        public void Pause() {
            if (anime_timer == null) return;
            anime_timer.Stop();
        }

        public void Play() {
            if(anime_timer == null) return;
            anime_timer.IsEnabled = true;
            anime_timer.Start();
        }

        public void Stop() {
            if (anime_timer == null) return;
            anime_timer.Stop();
            anime_timer.IsEnabled = false;
        }

        public void Dispose() {
            Stop();
            // After this the frames array is null, so the instance cannot hand out frames again.
            for(int a = 0; a < frames.Length; a++) {
                frames[a] = null;
            }
            frames = null;
            GC.Collect();
        }


        private void LoadProperty(string path) {
            List<int> del = new List<int>();
            List<Point> pos = new List<Point>();
            List<Point> size = new List<Point>();

            using (FileStream fs = new FileStream(path, FileMode.Open)) {

                while (fs.Position < fs.Length) {
                    // Scans the file for the byte pair 0x21 0xF9, reading one or two bytes per
                    // loop step.
                    if(fs.ReadByte()== 0x21 && fs.ReadByte() == 0xF9) {
                        // Skips two bytes and reads a two-byte value into a zeroed four-byte
                        // buffer, so on a little-endian machine ToInt32 yields it unsigned: bytes
                        // 0x0A 0x00 give 10.
                        fs.Seek(fs.Position + 1 + 1, SeekOrigin.Begin);
                        byte[] w = new byte[4];
                        fs.Read(w, 0, 2);
                        del.Add(BitConverter.ToInt32(w, 0));

                        // After two more skipped bytes, a following 0x2c byte starts four two-byte
                        // values read the same way: x and y go to pos, width and height to size.
                        fs.Seek(fs.Position + 1 + 1, SeekOrigin.Begin);
                        int tf = fs.ReadByte();
                        if(tf == 0x2c) {
                            Point p = new Point();
                            w = new byte[4];
                            fs.Read(w, 0, 2);
                            p.X = BitConverter.ToInt32(w, 0);
                            w = new byte[4];
                            fs.Read(w, 0, 2);
                            p.Y = BitConverter.ToInt32(w, 0);
                            pos.Add(p);

                            p = new Point();
                            w = new byte[4];
                            fs.Read(w, 0, 2);
                            p.X = BitConverter.ToInt32(w, 0);
                            w = new byte[4];
                            fs.Read(w, 0, 2);
                            p.Y = BitConverter.ToInt32(w, 0);
                            size.Add(p);
                        }

                        
                    }
                }
            }

            this.delay = del.ToArray();
            this.pos = pos.ToArray();
            this.size = size.ToArray();

        }

        //フレーム確保
        private void MakeFrames() {
            // The first frame sets the canvas size, and its top-left pixel gives the fill colour
            // for smaller frames.
            int width = (int)gif.Frames[0].Width;
            int height = (int)gif.Frames[0].Height;
            System.Drawing.Color basecolor = BitmapSourceToBitmap(gif.Frames[0]).GetPixel(0, 0);

            frames = new BitmapSource[gif.Frames.Count];
            frames[0] = gif.Frames[0];

            BitmapFrame lastFrame = null;
            for (int a = 1; a < frames.Length; a++) {
                BitmapFrame frame = gif.Frames[a];
                //フレームが実際より小さい問題
                if (frame.Width <= 20 || frame.Height <= 20) {
                    frame = lastFrame;
                } else {
                    frame = gif.Frames[a];
                    lastFrame = frame;
                }
                //フレーム組みたて
                frames[a] = MakeFrame(BitmapSourceToBitmap(frame), width, height, basecolor, (int)pos[a].X, (int)pos[a].Y);
            }
        }
        //フレーム組み立て
        private BitmapSource MakeFrame(System.Drawing.Bitmap b,int width,int height,System.Drawing.Color basecolor,int x,int y) {
            System.Drawing.Bitmap frame = new System.Drawing.Bitmap(width, height);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(frame);
            //ベースカラーで塗りつぶし
            if(b.Width < width || b.Height < height) {
                g.FillRectangle(new System.Drawing.SolidBrush(basecolor), new System.Drawing.Rectangle(0, 0, width, height));
            }
            
            //フレーム部分を上からはめる
            g.DrawImage(b, new System.Drawing.PointF(x, y));

            return BitmapToBitmapsource(frame);
        }

        //バグが治ったアニメーション造形
        private void MakeFramesByImage(string path) {

            // Disposed when the method ends, also after a failed frame read.
            using System.Drawing.Image image = System.Drawing.Image.FromFile(path);
            // Frames are counted along the image's first frame dimension.
            System.Drawing.Imaging.FrameDimension fd = new System.Drawing.Imaging.FrameDimension(image.FrameDimensionsList[0]);
            frames = new BitmapSource[image.GetFrameCount(fd)];//アニメーションのフレーム数
            delay = new int[frames.Length];
            // Looked up once; frame i's delay is read from its value at byte offset 4*i, e.g.
            // bytes 8 to 11 for frame 2, and without the item every delay is 0.
            System.Drawing.Imaging.PropertyItem pItem =
              image.PropertyItems.SingleOrDefault(s => s.Id == 0x5100);
            for (int i = 0; i < frames.Length; i++) {
                // Each frame is drawn onto its own bitmap of the full image size so it stays valid
                // after the source image is disposed.
                // BitmapToBitmapsource copies the pixels, so the bitmap and its Graphics are
                // disposed after each frame.
                using System.Drawing.Bitmap frame_bitmap = new System.Drawing.Bitmap(image.Width, image.Height);
                // DrawImage renders whichever frame is active, so the frame must be selected
                // before drawing.
                image.SelectActiveFrame(fd, i);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(frame_bitmap))
                    g.DrawImage(image, new System.Drawing.PointF(0f, 0f));
                frames[i] = BitmapToBitmapsource(frame_bitmap);
                delay[i] = pItem == null ? 0 : BitConverter.ToInt32(pItem.Value, i * 4);
            }
        }


        private System.Drawing.Bitmap ByteToBitmap(byte[] b) {
            using (MemoryStream stream = new MemoryStream(b)) {
                return new System.Drawing.Bitmap(stream);
            }
        }

        //BitmapをBitmapSourceに変換
        public static BitmapSource BitmapToBitmapsource(System.Drawing.Bitmap bitmap) {
            System.Drawing.Imaging.BitmapData bitmapData;

            // The pixel data is passed as Bgra32 whatever the bitmap's format; bitmaps made with
            // new Bitmap(width, height), as in MakeFramesByImage and MakeFrame, use the default
            // 32bpp ARGB format, whose byte layout matches.
            bitmapData = bitmap.LockBits(
                new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);

            BitmapSource bitmapSource = BitmapSource.Create(
                bitmapData.Width, bitmapData.Height,
                96, 96, //横96dpi,縦96dpi(dotPerInch)
                PixelFormats.Bgra32,//32bit RGB(+α)
                null, bitmapData.Scan0,
                bitmapData.Stride * bitmapData.Height,
                bitmapData.Stride);

            bitmap.UnlockBits(bitmapData);

            return bitmapSource;
        }

        //BitmapSourceをBitmapに変換
        public static System.Drawing.Bitmap BitmapSourceToBitmap(BitmapSource src) {
            BitmapSource source = src;
            //32bppArgb(=Bgra32)に変換
            if (source.Format != PixelFormats.Bgra32) {
                source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
                source.Freeze();
            }

            int width = (int)source.Width;
            int height = (int)source.Height;
            // Bytes per pixel are rounded up from bits: 32 bpp gives 4, so a 100 px wide image has
            // a 400-byte stride.
            int stride = width * ((source.Format.BitsPerPixel + 7) / 8);
            //ピクセルデータをbyte[]にコピー
            byte[] pixels = new byte[stride * height];
            source.CopyPixels(pixels, stride, 0);

            var bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Drawing.Imaging.BitmapData bitmapData = null;
            try {
                bitmapData = bitmap.LockBits(
                    new System.Drawing.Rectangle(0, 0, width, height),
                    System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                Marshal.Copy(pixels, 0, bitmapData.Scan0, pixels.Length);
            } catch {
                bitmap.Dispose();
                bitmap = null;
                throw;
            } finally {
                if (bitmap != null && bitmapData != null) bitmap.UnlockBits(bitmapData);
            }
            return bitmap;
        }


        /// <summary>
        /// GetFrame fills only frame and delay; pos and size keep their defaults.
        /// </summary>
        public class Frame {
            public BitmapSource frame;
            public int delay;
            public Point pos;
            public Point size;
        }
    }
}
