using System;
using System.Drawing;
using System.IO;
using System.Media;

namespace ScanDAL
{
    public class DeSkew
    {

        /// <summary>
        /// The output is a black square whose side is the diagonal plus 20 px, so no corner is
        /// clipped. Example: 300×400 gives 500 + 20 = 520. Each target pixel is rotated back into
        /// the source and bilinearly sampled from its four neighbours.
        /// </summary>
        public static Bitmap RotateImageBilinear(Bitmap bm, double angle)
        {
            //*************************************************
            // 1. gewuenschten Rotationswinkel in Radianten umrechnen

            double rotation = 0.017453292519943295 * (-angle);

            //*************************************************
            // 2. Um bei der spaeteren Rotation nichts abzuschneiden, wird ein Bitmap initialisiert, 
            // welches so gross wie die Diagonale des Rechtecks ist.
            // Dies ist der groesst mögliche Abstand zwischen 2 beliebigen Punkten des Rechtecks.

            int i1 = bm.Width;
            int j1 = bm.Height;

            // Hypotenuse ausrechnen, 20px "Sicherheitsabstand" zu jeder Seite.
            int iDim = (int)Math.Ceiling(Math.Sqrt(bm.Width * bm.Width + bm.Height * bm.Height)) + 20;

            // aktuellen (alten) Mittelpunkt berechnen
            int i1Center = i1 / 2;
            int j1Center = j1 / 2;

            // neuen Mittelpunkt berechnen -> Bild muss immer um den selben Mittelpunkt rotiert werden (Bildmittelpunkt)
            int i2Center = iDim / 2;

            // Bitmap erzeugen
            Bitmap bm2 = new Bitmap(iDim, iDim);

            // Alles Schwarz machen
            for (int j = 0; j < iDim; j++)
                for (int i = 0; i < iDim; i++)
                    bm2.SetPixel(i, j, Color.Black);
            
            
            //*************************************************
            // 3. Pixel des rotierten Bildes berechnen
            //// Dazu ist es noetig, jeden Pixel zu ueberpruefen.Dazu wird ein Koordinatensystem eingefuehrt, dabei wird der Mittelpunkt des Rechtecks auf den Urpsrung gedreht.Alle Winkel werden in Arcusmass angegeben.
            for (int j = 0; j < iDim; j++)
            {
                for (int i = 0; i < iDim; i++)
                {
                    int x = i - i2Center;
                    int y = i2Center - j;
                    double radius = Math.Sqrt(x * x + y * y);
                    double alpha = 0;
                    // When x = 0, the angle is set explicitly to 90° or 270°. The origin copies
                    // the source centre pixel directly because its radius is 0.
                    if (x == 0)
                    {
                        if (y == 0)
                            // Ursprung, direkt setzen und loop fortfahren
                        {
                            bm2.SetPixel(i, j, bm.GetPixel(i1Center, j1Center));
                            continue;
                        }
                        else
                        {
                            if (y < 0)
                                alpha = (270.0 / 180 * Math.PI);
                            else
                                alpha = (90.0 / 180 * Math.PI);
                        }
                    }
                    else
                        alpha = Math.Atan2(y, x);

                    // Alpha anpassen 
                    alpha -= rotation;

                    // neue Koordinaten ausrechnen
                    double dblXBMP = radius * Math.Cos(alpha);
                    double dblYBMP = radius * Math.Sin(alpha);

                    // ins Koordinatensystem übernehmen
                    dblXBMP += i1Center;
                    dblYBMP = j1Center - dblYBMP;

                    // Integerkoordinaten errechnen
                    int iX1 = (int)Math.Floor(dblXBMP);
                    int iY1 = (int)Math.Floor(dblYBMP);
                    int iX2 = (int)Math.Ceiling(dblXBMP);
                    int iY2 = (int)Math.Ceiling(dblYBMP);

                    // wenn die Koords im neuen Rechteck liegen, dann einfaerben
                    if (iX1 >= 0 && iX2 >= 0 && iX1 < i1 && iX2 < i1 && iY1 >= 0 && iY2 >= 0 && iY1 < j1 && iY2 < j1)
                    {
                        // 4 benachbarte Pixel holen
                        // a1 b
                        // a2 b2

                        double prozH = dblXBMP - iX1;
                        double prozV = dblYBMP - iY1;
                        Color a1 = bm.GetPixel(iX1, iY1);
                        Color b1 = bm.GetPixel(iX2, iY1);
                        Color a2 = bm.GetPixel(iX1, iY2);
                        Color b2 = bm.GetPixel(iX2, iY2);

                        // horizontale Interpolation
                        double rH1 = (1 - prozH) * a1.R + prozH * b1.R;
                        double gH1 = (1 - prozH) * a1.G + prozH * b1.G;
                        double bH1 = (1 - prozH) * a1.B + prozH * b1.B;
                        double rH2 = (1 - prozH) * a2.R + prozH * b2.R;
                        double gH2 = (1 - prozH) * a2.G + prozH * b2.G;
                        double bH2 = (1 - prozH) * a2.B + prozH * b2.B;
                        // vertikale Interpolation
                        int r = (int)Math.Round((1 - prozV) * rH1 + prozV * rH2);
                        int g = (int)Math.Round((1 - prozV) * gH1 + prozV * gH2);
                        int B = (int)Math.Round((1 - prozV) * bH1 + prozV * bH2);

                        // eventuell unzulässige Werte korrigieren
                        if (r < 0)
                            r = 0;
                        if (r > 255)
                            r = 255;
                        if (g < 0)
                            g = 0;
                        if (g > 255)
                            g = 255;
                        if (B < 0)
                            B = 0;
                        if (B > 255)
                            B = 255;

                        bm2.SetPixel(i, j, Color.FromArgb(r, g, B));
                    }
                }
            }
            return bm2;
        }

        /// <summary>
        /// The skew angle is measured on bmpIn, but the counter-rotation is applied to bmp, so both
        /// must show the same page at the same scale. The result is GIF-encoded.
        /// </summary>
        public static byte[] ProcessImage(Bitmap bmp, Bitmap bmpIn)
        {
            var sk = new gmseDeskew(bmpIn);
            double angle = sk.GetSkewAngle();

            byte[] arr;
            using (Bitmap b2 = RotateImage(bmp, -angle))
            {
                using (MemoryStream s = new MemoryStream())
                {
                    b2.Save(s, System.Drawing.Imaging.ImageFormat.Gif);
                    arr = s.ToArray();
                }
                b2.Dispose();
            }
            return arr;

        }

        /// <summary>
        /// The output keeps the source size and DPI, so rotated content past the edges is cut off.
        /// The image is shifted down by width·tan(|angle|) to make room for the rotation about the
        /// top-left corner. For example, width 1000 at 1° gives about 17 px.
        /// </summary>
        public static Bitmap RotateImage(Bitmap bmp, double angle)
        {
            Graphics g = null;
            Bitmap bNew = new Bitmap(bmp.Width, bmp.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            double h = bmp.Width * Math.Tan((Math.Abs(angle) * (Math.PI / 180)));
            bNew.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);

            g = Graphics.FromImage(bNew);
            try
            {
                // The white fill is tall enough to cover the shifted area, so uncovered regions
                // come out white rather than black.
                g.FillRectangle(Brushes.White, 0, 0, bmp.Width, bmp.Height + (int)h);

                g.RotateTransform((float)angle, System.Drawing.Drawing2D.MatrixOrder.Append);
                g.DrawImage(bmp, 0, (int)h);
            }
            finally
            {
                g.Dispose();
            }
            return bNew;
        }

    }

}
