/*
 * Hosts arbitrary Visual objects directly in the visual tree. The VisualCollection created with
 * this element as parent attaches added visuals as children, and the two overrides let WPF
 * enumerate them for rendering and hit testing.
 */
using System.Windows.Media;

namespace BelveDex
{
    public class VisualHost : System.Windows.FrameworkElement
    {
        // Create a collection of child visual objects.
        private VisualCollection _visuals;

        public VisualHost()
        {
            _visuals = new VisualCollection(this);
        }

        protected override Visual GetVisualChild(int index)
        {
            // Valid indexes run from 0 to VisualChildrenCount minus one.
            return _visuals[index];
        }

        protected override int VisualChildrenCount
        {
            get { return _visuals.Count; }
        }

        public void AddVisual(Visual visual)
        {
            _visuals.Add(visual);
        }

        public void RemoveVisual(Visual visual)
        {
            _visuals.Remove(visual);
        }

        public void Clear()
        {
            _visuals.Clear();
        }
    }
}
