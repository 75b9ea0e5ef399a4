using System.Windows;

namespace BelveDex
{
    /// <summary>
    /// An input control whose value can be saved and restored (Escape undoes the last edit).
    /// </summary>
    public interface IUndoable
    {
        void SaveUndo();

        /// <summary>
        /// Restores the saved value; returns whether the value changed.
        /// </summary>
        bool DoUndo();

        void ResetUndo();
    }

    /// <summary>
    /// An input control with a default value.
    /// </summary>
    public interface IDefaultable
    {
        object GetDefault();

        void ResetValue_ToDefaultValue();

        bool IsValue_DefaultValue();
    }

    /// <summary>
    /// Moves the focus from current forward or backward; bMoved tells whether it was moved.
    /// </summary>
    public delegate void dlgMoveFocus(FrameworkElement current, bool bForward, out bool bMoved);

    /// <summary>
    /// A control that lets the focus manager move the focus on its behalf.
    /// </summary>
    public interface IFocusOverrideable
    {
        dlgMoveFocus MoveFocusEx { get; set; }
    }

    /// <summary>
    /// Input format of a TTextBox.
    /// </summary>
    public enum TextBoxFormatType
    {
        None,
        Date,
        Integer,
        /// <summary>
        /// Three decimal places.
        /// </summary>
        Decimal
    }

    /// <summary>
    /// Kinds of background work of TThreadManager; threads of one kind run one at a time.
    /// CalcLagerstand1..6 are contiguous, one per booking mask; they start at 21, since callers
    /// take the slots above 20 as the masks' own and 20 as the shared one.
    /// </summary>
    public enum TThreadOperation
    {
        END_FORM,
        DocumentSelect,
        Reports,
        LoadingSaldoConfUpload,
        CalcLagerstand1 = 21,
        CalcLagerstand2,
        CalcLagerstand3,
        CalcLagerstand4,
        CalcLagerstand5,
        CalcLagerstand6
    }
}
