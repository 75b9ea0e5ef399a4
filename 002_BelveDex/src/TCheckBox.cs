using System.Windows.Controls;

namespace BelveDex
{
    /// <summary>
    /// CheckBox whose state can be saved and restored by the focus manager (IUndoable).
    /// </summary>
    public class TCheckBox : CheckBox, IUndoable
    {
        private bool? _UndoValue;
        private bool _UndoValueSet;

        public void SaveUndo()
        {
            _UndoValue = IsChecked;
            _UndoValueSet = true;
        }

        /// <summary>
        /// Returns false without change until SaveUndo has been called; otherwise restores the saved
        /// state and returns whether it differed.
        /// </summary>
        public bool DoUndo()
        {
            if (!_UndoValueSet)
                return false;

            bool bChanged = IsChecked != _UndoValue;
            IsChecked = _UndoValue;
            return bChanged;
        }

        public void ResetUndo()
        {
            _UndoValue = null;
            _UndoValueSet = false;
        }
    }
}
