using System.Windows.Media;
/*
 * 
 * Diese Klassen sind nur deswegen notwendig, um das Zeichnen der
 * PDF - Felder für den Ausdruck im Visual zu verifizieren.
 * 
 * Leider stellt wpf eine solche Funktion nicht zu Verfügung.
 */

namespace BLL
{
    /// <summary>
    /// Wraps a DrawingContext and tags it with an id so that drawing the PDF fields can be traced
    /// and checked.
    /// </summary>
    public class TDrawingContext
    {
        /// <summary>
        /// This is a static counter shared by all instances and incremented without a lock; each
        /// new context takes the next number as its TempId.
        /// </summary>
        public static int counter = 0;

        public TDrawingContext(DrawingContext c)
        {
            
            this.c = c;
            var i = counter++;
            TempId = i.ToString();
        }

        public string TempId {get;set;}
        public string Group { get; set; }

        public DrawingContext c { get; set; }

        internal void Close()
        {
            c.Close();
        }

        internal void DrawText(FormattedText formattedText, System.Windows.Point point)
        {
            c.DrawText(formattedText, point);
        }

        internal void DrawLine(Pen pen, System.Windows.Point point, System.Windows.Point point_2)
        {
            c.DrawLine(pen, point, point_2);
        }

        internal void PushTransform(RotateTransform rotateTransform)
        {
            c.PushTransform(rotateTransform);
        }

        internal void Pop()
        {
            c.Pop();
        }
    }

    /*
     * diese klasse braucgt man nur, um in anderen Code zu verifizieren, ob 
     * das Retedern stattgefunden hat, in dem eine public Visual-Element
     * zugriff implementiert ist.
     */
    public class TDrawingVisual : DrawingVisual
    {
        Visual temp;

        public string Group { get; set; }

        /// <summary>
        /// This hides the base RenderOpen and returns the wrapper, so a call through a
        /// DrawingVisual reference gets the plain context.
        /// </summary>
        public TDrawingContext RenderOpen()
        {
            return new TDrawingContext(base.RenderOpen());
        }

        public TDrawingVisual() {}
        public TDrawingVisual(DrawingVisual v) { 
            temp = v; 
        }
        public TDrawingVisual(Visual v) { temp = v; }

        /// <summary>
        /// Returns the wrapped visual when one was given, or else this instance.
        /// </summary>
        public Visual GetCurrent()
        {
            if (temp != null)
                return temp;
            else
                return this;
        }

    }

}
