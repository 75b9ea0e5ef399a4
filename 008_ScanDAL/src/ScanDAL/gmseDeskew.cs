using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ScanDAL
{
    /// <summary>
    /// Measures how far the lines of a page are tilted, with a Hough transform over the lower
    /// edges of the dark areas (the base lines of text and the edges of bars).
    /// </summary>
    public class gmseDeskew
    {
        /// <summary>Largest tilt looked for, in degrees either way.</summary>
        private const double MAX_ANGLE = 20;
        private const double STEP = 0.2;
        /// <summary>Number of strongest lines whose angles are averaged.</summary>
        private const int TOP_LINES = 20;
        private const int DARK = 140;

        private readonly Bitmap _bmp;

        public gmseDeskew(Bitmap bmp)
        {
            _bmp = bmp;
        }

        /// <summary>
        /// Angle in degrees; positive when the lines fall to the right (turned clockwise).
        /// </summary>
        public double GetSkewAngle()
        {
            int w = _bmp.Width, h = _bmp.Height;
            bool[] dark = GetDarkPixels(w, h);

            int steps = (int)Math.Round(2 * MAX_ANGLE / STEP) + 1;
            double[] sin = new double[steps], cos = new double[steps];
            for (int a = 0; a < steps; a++)
            {
                double rad = (-MAX_ANGLE + a * STEP) * Math.PI / 180;
                sin[a] = Math.Sin(rad);
                cos[a] = Math.Cos(rad);
            }

            // d = y·cos(a) − x·sin(a) lies in [−w, w + h]; offset by w to index from 0.
            int dCount = 2 * w + h + 2;
            int[] acc = new int[steps * dCount];
            for (int y = 0; y < h - 1; y++)
                for (int x = 0; x < w; x++)
                {
                    if (!dark[y * w + x] || dark[(y + 1) * w + x])
                        continue;
                    for (int a = 0; a < steps; a++)
                    {
                        int d = (int)Math.Round(y * cos[a] - x * sin[a]) + w;
                        acc[a * dCount + d]++;
                    }
                }

            // The strongest cells, each a line; their mean angle is the tilt.
            int[] best = new int[TOP_LINES];
            for (int i = 0; i < TOP_LINES; i++) best[i] = -1;
            for (int i = 0; i < acc.Length; i++)
            {
                if (acc[i] == 0)
                    continue;
                int pos = TOP_LINES - 1;
                if (best[pos] != -1 && acc[best[pos]] >= acc[i])
                    continue;
                while (pos > 0 && (best[pos - 1] == -1 || acc[best[pos - 1]] < acc[i]))
                {
                    best[pos] = best[pos - 1];
                    pos--;
                }
                best[pos] = i;
            }

            double sum = 0;
            int count = 0;
            foreach (int i in best)
            {
                if (i == -1)
                    continue;
                sum += -MAX_ANGLE + (i / dCount) * STEP;
                count++;
            }
            return count == 0 ? 0 : sum / count;
        }

        private bool[] GetDarkPixels(int w, int h)
        {
            bool[] dark = new bool[w * h];
            using (Bitmap b = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.Clear(Color.White);
                    g.DrawImage(_bmp, 0, 0, w, h);
                }
                BitmapData data = b.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                byte[] raw = new byte[data.Stride * h];
                Marshal.Copy(data.Scan0, raw, 0, raw.Length);
                b.UnlockBits(data);
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int i = y * data.Stride + x * 4;
                        dark[y * w + x] = (raw[i] * 29 + raw[i + 1] * 150 + raw[i + 2] * 77) >> 8 < DARK;
                    }
            }
            return dark;
        }
    }
}
