/*
 * Picks a ControlTemplate for an item; the base SelectTemplate always returns null, leaving the
 * choice to overrides.
 */
namespace BelveDex
{
    using System.Windows;
    using System.Windows.Controls;

    public class TControlTemplateSelector
    {
        public virtual ControlTemplate SelectTemplate( object item)
        {
            return null;
        }
    }
}
