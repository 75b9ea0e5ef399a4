/*
 * A WPF text box that keeps two texts apart: the value read and written through Text, and the
 * displayed base.Text, which can be formatted as a date, integer or decimal and can carry a unit
 * suffix. User edits flow through OnTextChanged into the value. Every display change the control
 * makes itself goes through SetBaseText or ValidateAndFormat behind a guard flag, so it is not
 * mistaken for input. ValidateAndFormat runs on focus loss, paste, clear and undo, or lazily from
 * IsValid; it fills in the default value, normalizes the value, reattaches the suffix and sets or
 * clears the red border. Gaining focus shows the raw value again and selects all of it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BelveDex
{
    /// <summary>
    /// TextBox with different formatting options and input validation.
    /// </summary>
    /// <example>
    /// <code><![CDATA[TTextBox tbMinTemp = new TTextBox()
    /// {
    ///     IsInputRequired = true,
    ///     FormatType = TextBoxFormatType.Date,
    ///     BuchungsJahr = this.WebBuchung.Buchungsjahr
    /// };]]></code>
    /// </example>
    public class TTextBox : TextBox, IUndoable, IDefaultable
    {
        /// <summary>
        /// Suffix shown after the value, separated by one space; null or empty means no suffix.
        /// </summary>
        private string _CustomExtension = null;
        private string _DefaultValue = null;
        /// <summary>
        /// The value as seen through Text: it has no suffix and, after validation, is in normalized
        /// form, while base.Text holds what is displayed.
        /// </summary>
        private string _InternalText = null;
        /// <summary>
        /// Set while the control itself changes base.Text, so OnTextChanged does not treat that
        /// change as user input.
        /// </summary>
        private bool _IsInSetBaseText = false;
        /// <summary>
        /// Null means the text has not been validated since the last user edit; IsValid then
        /// validates on demand.
        /// </summary>
        private bool? _IsValid;
        private string UndoText = null;


        #region DefaultRedBorder        

        private Brush _DefaultBrush;
        private Style _DefaultStyle;
        /// <summary>
        /// When set, the next non-forced DisableRedBorder only clears this flag and leaves the
        /// border red.
        /// </summary>
        private bool _ForceRedBorder = false;
       
        #endregion
        public string CustomExtension
        {
            get
            {
                return _CustomExtension;
            }
            set
            {
                if ( _CustomExtension == value )
                    return;

                // The old suffix is stripped before the new one is stored, because
                // RemoveCustomExtension reads the current value. For example, a display of "12 kg"
                // with the new suffix "t" becomes "12" and then "12 t"; an empty box gets no bare
                // suffix.
                SetBaseText(RemoveCustomExtension(base.Text));


                _CustomExtension = value;

                if (IsCustomExtensionUsed && !string.IsNullOrEmpty(base.Text))
                    SetBaseText( base.Text + " " + _CustomExtension);


            }
        }

        private bool IsCustomExtensionUsed
        {
            get
            {
                return  ! string.IsNullOrEmpty(CustomExtension);
            }
        }

        private bool EndsWithCustomExtension(string sTemp)
        {
            // The check ignores case and trailing spaces, so "5 KG " ends with "kg".
            return sTemp != null && ! string.IsNullOrEmpty(CustomExtension) && sTemp.ToLower().TrimEnd(' ').EndsWith(CustomExtension.ToLower());
        }

        private string RemoveCustomExtension(string sTemp)
        {
            // Loops so that repeated suffixes all go, e.g. "5 kg kg" becomes "5"; text without the
            // suffix comes back unchanged.
            while (EndsWithCustomExtension(sTemp))
            {
                sTemp = sTemp.TrimEnd(' ');
                sTemp = sTemp.Substring(0, sTemp.Length - CustomExtension.Length).TrimEnd(' ');
            }

            return sTemp;
        }

        #region DefaultValue

        public string DefaultValue
        {
            get
            {
                return _DefaultValue;
            }
            set
            {
                if ( _DefaultValue == value)
                    return;

                // A value that still equals the old default (ignoring case) counts as not entered,
                // so it is dropped and the new default takes its place.
                if (!string.IsNullOrEmpty( _InternalText ) && ! string.IsNullOrEmpty(_DefaultValue) && string.Compare( _InternalText, _DefaultValue, true) == 0)
                    _InternalText = null;

                _DefaultValue = value;

                // Clear revalidates, and validation puts the new default into the display.
                if (string.IsNullOrEmpty(_InternalText))
                    Clear();
                
            }
        }

        #endregion

        #region Text

        public new string Text
        {
            get
            {
                // Returns the internal value, never the displayed text with its weekday or suffix;
                // null reads as an empty string.
                return _InternalText ?? "";
            }
            set
            {
                // Setting Text shows the raw value without formatting or suffix until
                // ValidateAndFormat runs, e.g. on focus loss.
                _InternalText = value;
                SetBaseText(value);
            }
        }

        private void SetBaseText(string text)
        {
            // Skipping equal text avoids a TextChanged event and a lost selection.
            if (base.Text == text)
                return;
                

                _IsInSetBaseText = true;
                // Replacing base.Text drops a full selection, so the selection is restored
                // afterwards.
                bool allSelected = AllSelected();
                base.Text = text;
                if (allSelected)
                    this.SelectAll();

                _IsInSetBaseText = false;
        }

        public void ClearNumberField()
        {
            decimal value = 0.0m;
            // Keeps a value that parses as zero and clears everything else, including nonzero
            // numbers and text that does not parse.
            if (!decimal.TryParse(this.Text, out value) || value != 0.0m)
                this.Clear();
        }

        public new void Clear()
        {
            // Both texts are emptied before validation, which then fills in the default value if
            // one is set.
            _InternalText = null;
            SetBaseText(null);
            ValidateAndFormat();
        }

        public bool IsValid
        {
            get
            {
                // Validation runs lazily here after the user has edited the text.
                if (!_IsValid.HasValue)
                    ValidateAndFormat();
                return _IsValid.Value;
            }
            private set
            {
                _IsValid = value;
            }
        }

        #endregion

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            // Runs only when focus comes from another element that is not a context menu or menu
            // item, so returning from the box's own menu does not reset the text or the selection.
            if (e.OldFocus != null && !(e.OldFocus is ContextMenu) && !(e.OldFocus is MenuItem))
            {
                // Shows the raw value for editing, or the default when nothing was entered; the
                // validation that follows formats it in the focused style, e.g. a date in short
                // form without its weekday.
                if (string.IsNullOrEmpty( _InternalText) && ! string.IsNullOrEmpty( DefaultValue ))
                    SetBaseText(GetFormattedDefaultValueWithExtension());
                else
                    SetBaseText(_InternalText);
                
                ValidateAndFormat();

                this.SelectAll();
            }
        }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {

            base.OnSelectionChanged(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Only user edits reach this branch with the flag clear; they replace the internal
            // value as typed and mark it as unvalidated.
            if (!_IsInSetBaseText)
            {
                _InternalText = base.Text;
               

                _IsValid = null;
            }

            base.OnTextChanged(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            // Formats the finished entry; dates gain their weekday now that the box is unfocused.
            ValidateAndFormat();
        }

        public bool      CanUndo
        {
            get
            {
                return UndoText != null;
            }
        }

        public bool Undo()
        {
            // UndoText is restored once and then cleared, so CanUndo is false after a successful
            // call.
            if (UndoText == null)
                return false;
            else
            {
                SetBaseText(UndoText);
                ValidateAndFormat();
                UndoText = null;
                return true;
            }

        }

        private string GetFormattedDefaultValueWithExtension()
        {
            // The suffix is appended with a single space, matching what ValidateAndFormat
            // displays.
            return this.GetFormattedDefaultValueWithoutExtension() + (IsCustomExtensionUsed ? " " + this.CustomExtension : "");
        }

        public string GetFormattedDefaultValueWithoutExtension()
        {
            string result = null;
            if (this.DefaultValue != null)
            {
                result = GetFormattedValueWithoutExtension(DefaultValue);

            }

            return result;
        }

        /// <summary>
        /// Returns null when FormatType is none of Date, Integer or Decimal, or when the input does
        /// not parse.
        /// </summary>
        private string GetFormattedValueWithoutExtension(string input)
        {
            string result = null;
            DateTime dt;
            decimal value;

            switch (this.FormatType)
            {
                case TextBoxFormatType.Date:

                    if (DateTime.TryParse(input, out dt))
                        result = FormatDateValue(dt);
                    break;

                case TextBoxFormatType.Integer:
                    if (decimal.TryParse(input, out value))
                        result = string.Format("{0:0}", decimal.Parse(input));
                    break;

                case TextBoxFormatType.Decimal:
                    if (decimal.TryParse(input, out value))
                        result = value.ToString("#,##0.000");
                    break;
            }

            return result;


        }

        public string GetFormattedTextWithoutExtension()
        {
            return GetFormattedValueWithoutExtension(this.Text);



        }

        public void ValidateAndFormat()
        {
            // The guard stays set for this whole method so that OnTextChanged ignores the display
            // changes made here.
            _IsInSetBaseText = true;

            bool isValid = false;

            // Captured before any change so that a fully selected text can be reselected after
            // reformatting.
            bool allSelected = AllSelected();

            string textWithoutExtension = RemoveCustomExtension(base.Text);
            if (string.IsNullOrEmpty(textWithoutExtension))
            {
                // Empty input is valid unless input is required.
                isValid = ! this.IsInputRequired; 

                // wenn kein Wert angegeben wurde, Default-Value setzen
                if (!string.IsNullOrEmpty(this.DefaultValue))
                {
                    // A non-empty default makes empty input valid even when input is required; the
                    // display shows the formatted default with its suffix, while the internal
                    // value keeps the raw default.
                    isValid = isValid | true;
                    SetBaseText(GetFormattedDefaultValueWithExtension());
                    _InternalText = this.DefaultValue;

                }

            }
            else
            {
                bool wurdeFormatiert = false;
                switch (this.FormatType)
                {
                    case TextBoxFormatType.Date:

                        DateTime dt;
                        // Trailing dots are dropped before parsing, so "5.3." parses like "5.3".
                        if (!string.IsNullOrEmpty(textWithoutExtension) && DateTime.TryParse(textWithoutExtension.TrimEnd('.'), out dt))
                        {
                            // A date outside BuchungsJahr is moved into that year unless the year
                            // was typed. Typed means the text ends in '.' or ',' followed by the
                            // four-digit year or its two-digit form, such as ".2024" or ".24".
                            // With BuchungsJahr 2023, "5.3" parsed into another year becomes
                            // 5.3.2023, while "5.3.24" stays in 2024.
                            if (BuchungsJahr != 0 && dt.Year != BuchungsJahr)
                            {
                                if ( !
                                    (
                                    textWithoutExtension.TrimEnd(new [] {'.'}).EndsWith("." + dt.Year.ToString()) || textWithoutExtension.TrimEnd(new [] {'.'}).EndsWith(("." + dt.Year.ToString()).Replace(".20", "."))
                                    ||
                                    textWithoutExtension.TrimEnd(new [] { ',' }).EndsWith("," + dt.Year.ToString()) || textWithoutExtension.TrimEnd(new [] {','}).EndsWith(("," + dt.Year.ToString()).Replace(",20", ","))

                                    )
                                  )
                                { 

                                    // A day that month lacks in BuchungsJahr, such as 29.2, is
                                    // not a date there and counts as unparseable.
                                    if (dt.Day > DateTime.DaysInMonth(this.BuchungsJahr, dt.Month))
                                        break;
                                    dt = new DateTime(this.BuchungsJahr, dt.Month, dt.Day);
                                }
                            }

                            // The display gets the focus-dependent date form, while the internal
                            // value keeps the short date.
                            SetBaseText(FormatDateValue(dt));
                            _InternalText = dt.ToShortDateString();
                            wurdeFormatiert = true;

                            isValid = true;
                        }
                        break;

                    case TextBoxFormatType.Integer:
                        int intValue;
                        double doubleValue;
                        // Integer input only updates the internal value; the display is rewritten
                        // below only when a suffix is used.
                        if (int.TryParse(textWithoutExtension, out intValue))
                        {
                            _InternalText = string.Format("{0}", intValue);
                            wurdeFormatiert = true;
                            isValid = true;
                        }
                        else if (double.TryParse(textWithoutExtension, out doubleValue) && doubleValue % ((int)doubleValue) == 0)
                        {
                            _InternalText = string.Format("{0}", (int)doubleValue);
                            wurdeFormatiert = true;
                            isValid = true;
                        }
                        break;

                    case TextBoxFormatType.Decimal:
                        decimal value;
                        if (decimal.TryParse(textWithoutExtension, out value))
                        {
                            _InternalText = value.ToString("#,##0.000");
                            wurdeFormatiert = true;
                            isValid = true;
                        }
                        break;

                    default:
                        // Without a FormatType, any non-empty text is valid and is kept as typed,
                        // minus the suffix.
                        isValid = true;
                        _InternalText = textWithoutExtension;
                        wurdeFormatiert = true;
                        break;

                }


                if (IsCustomExtensionUsed)
                {
                    // Text that did not parse is kept as typed, so the suffix is reattached even
                    // to invalid input.
                    if (!wurdeFormatiert)
                        _InternalText = textWithoutExtension;

                    // The display is rebuilt from the normalized value plus the suffix, e.g. a
                    // Decimal 3 with suffix kg shows "3.000 kg" in an English culture.
                    SetBaseText(_InternalText + " " + CustomExtension);
                }

                
                if (allSelected)
                    this.SelectAll();
            }


            this.IsValid = isValid;

            // The border colour of a disabled box is never changed here.
            if (this.IsEnabled)
            {
                if (isValid)
                    DisableRedBorder();
                else
                    InternalEnableRedBorder();
            }

            _IsInSetBaseText = false;





        }





        /// <summary>
        /// Returns if text is fully selected
        /// </summary>
        /// <returns></returns>
        private bool AllSelected()
        {
            // Compares with the length of the internal value, not of the displayed text; when that
            // value is empty, an empty selection counts as all selected.
            return (this.SelectionLength == (this.Text != null ? this.Text.Length : 0));
        }

        private string FormatDateValue(DateTime dt)
        {
            // Short form while editing; otherwise the weekday name followed by
            // day.month.four-digit year.
            if (IsKeyboardFocused)
                return dt.ToShortDateString();
            else
                return dt.ToString("dddd, dd.MM.yyyy");
        }


        /// <summary>
        /// While true, IsValue_DefaultValue reports the value as the default; it is set between
        /// BeginDefaultValueChange and EndDefaultValueChange.
        /// </summary>
        private bool _InDefaultValueChange = false;


        #region DefaultRedBorder

        public void EnableRedBorder( bool SurviveLostFocus = false)
        {
            // InternalEnableRedBorder clears the flag first, so the flag has to be set after that
            // call.
            InternalEnableRedBorder();
            _ForceRedBorder = SurviveLostFocus;
        }

        private void InternalEnableRedBorder()
        {
            _ForceRedBorder = false;
            // The original brush and focus style are captured only on the first red border, so
            // DisableRedBorder can restore them.
            if (_DefaultBrush == null)
                _DefaultBrush = BorderBrush;
            if (_DefaultStyle == null)
                _DefaultStyle = FocusVisualStyle;
            BorderBrush = Brushes.Red;
            FocusVisualStyle = null;
        }


        public void DisableRedBorder(bool bForce = false)
        {
            // A surviving red border outlasts exactly one non-forced call. After
            // EnableRedBorder(true), a valid ValidateAndFormat only clears the flag and the next
            // valid pass restores the border; bForce restores it at once.
            if (_ForceRedBorder)
            {
                _ForceRedBorder = false;
                if (!bForce)
                    return;
            }

            if (_DefaultBrush != null && BorderBrush != _DefaultBrush)
                BorderBrush = _DefaultBrush;

            if (_DefaultStyle != null && FocusVisualStyle != _DefaultStyle)
                FocusVisualStyle = _DefaultStyle;
        }
        #endregion

        #region IMSEdit members

        /// <summary>
        /// indicates the values was generated automatically
        /// </summary>
        public string AutomaticallySet { get; set; }

        public void SaveUndo()
        {
            // Snapshots the internal value and marks the undo state as set, even when the value is
            // null.
            UndoValue = _InternalText;
        }

        public bool DoUndo()
        {
            // There is nothing to restore unless SaveUndo or UndoValue was set after the last
            // ResetUndo.
            if (!_UndoValueSet)
                return false;

            // Reports whether restoring changed the value; the snapshot is kept, so DoUndo can be
            // repeated.
            bool bChanged = _InternalText != (string)UndoValue;

            _InternalText  = (string)UndoValue;
            SetBaseText((string)UndoValue);
            ValidateAndFormat();

            this.SelectAll();

            return bChanged;
        }

        public void ResetUndo()
        {
            _UndoValue = null;
            _UndoValueSet = false;
        }

        public bool ChangedSinceLastReset()
        {
            // True once a snapshot exists after the last ResetUndo, whether or not the text
            // differs from it.
            return _UndoValueSet;
        }

        private object _UndoValue = null;
        bool _UndoValueSet = false;

        public object UndoValue
        {
            get
            {
                return _UndoValue;
            }
            set
            {
                _UndoValue = value;
                _UndoValueSet = true;
            }
        }


        #endregion

        #region IDefaultable Members

        public object GetCurrentValue()
        {
            return this.GetFormattedTextWithoutExtension();
        }

        public object GetDefault()
        {
            return this.GetFormattedDefaultValueWithoutExtension();
        }

        public void ResetValue_ToDefaultValue()
        {
            this.Clear();
        }

        public bool IsValue_DefaultValue()
        {
            // During a default value change, the box always counts as showing its default.
            if (_InDefaultValueChange)
                return true;

            string formattedDefault = GetFormattedDefaultValueWithoutExtension();
            string formattedText = this.GetFormattedTextWithoutExtension();
            // If neither value has a formatted form, the raw texts are compared case-sensitively,
            // with a null default read as empty.
            if (formattedDefault == null && formattedText == null)
                return (this.DefaultValue ?? "") == this.Text;

            // Otherwise the formatted forms are compared, so different spellings of the same
            // number or date count as equal, and only one of them being null gives false.
            return formattedDefault == formattedText;
        }

        public void BeginDefaultValueChange()
        {
            _InDefaultValueChange = true;
        }


        public void EndDefaultValueChange()
        {
            _InDefaultValueChange = false;
        }

        #endregion

        #region IInputRequired members

        public bool IsInputRequired { get; set; }

        #endregion

        #region IFormattable Members

        /// <summary>
        /// Type of formatting
        /// </summary>
        public TextBoxFormatType FormatType { get; set; }

        #endregion

        /// <summary>
        /// Year that entered dates are moved into; 0 turns the adjustment off.
        /// </summary>
        public int BuchungsJahr { get; set; }

        #region Custom TextBox handling
        public TTextBox() : base()
        {
            // Pastes go to OnPaste instead of the default paste.
            DataObject.AddPastingHandler(this, OnPaste);

            
            this.PreviewMouseLeftButtonDown += TTextBox_PreviewMouseLeftButtonDown;
        }

        private void TTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on an unfocused box only focuses it; swallowing the click stops the caret
            // from being placed, so the select-all from focus gain is kept.
            if(!IsKeyboardFocusWithin)
            {
                e.Handled = true;
                this.Focus();
            }
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.SourceDataObject.GetDataPresent(DataFormats.Text, true))
                return;

            string sTemp = e.SourceDataObject.GetData(DataFormats.Text) as string;

            bool acceptsReturn = this.AcceptsReturn;
            this.AcceptsReturn = true;

            int iSelectionStart = this.SelectionStart;

            

            string modifiedText = "";
            // The pasted text replaces the selection within the internal value. If the selection
            // reaches past that value, e.g. because the display is longer with a weekday or
            // suffix, the whole content is replaced. Example: value "12", selection start 1 and
            // length 1, paste "34" gives "134".
            if (_InternalText != null && _InternalText.Length >= iSelectionStart + this.SelectionLength)
                modifiedText = _InternalText.Remove(iSelectionStart, this.SelectionLength);
            else
            {
                modifiedText = "";
                iSelectionStart = 0;
            }

            modifiedText = modifiedText.Insert(iSelectionStart, sTemp);

            // A MaxLength of 0 means unlimited; otherwise the result is cut, e.g. MaxLength 3
            // turns "1234" into "123".
            if (this.MaxLength != 0 && modifiedText.Length > this.MaxLength)
            {
                modifiedText = modifiedText.Substring(0, this.MaxLength);
            }

            this.SetBaseText(modifiedText);
            this.SelectionStart = iSelectionStart + sTemp.Length;
            this.SelectionLength = 0;

            this.AcceptsReturn = acceptsReturn;
            this.ValidateAndFormat();
            e.Handled = true;
            // Cancelling stops the TextBox from inserting the text a second time.
            e.CancelCommand();
        }

        #endregion
    }
}
