/*
 * A ComboBox that can require a selection: validation runs on keyboard focus loss or on the first
 * read of IsValid, turning the border red when a required combo has no selected item and restoring
 * the saved brush otherwise.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows;
namespace BelveDex
{
    public class TComboBox : System.Windows.Controls.ComboBox
    {
        public bool IsInputRequired { get; set; }

        private Brush _DefaultBrush;

        /// <summary>
        /// Null means not validated since construction or the last Clear, and IsValid then runs
        /// Validate before reading it.
        /// </summary>
        private bool? _IsValid;

        public bool IsValid
        {
            get
            {
                if (_IsValid == null)
                {
                    Validate();
                };

                return _IsValid.Value;
            }
        }

        public void Clear()
        {
            this.SelectedItem = null;

            // Resetting to null makes the next IsValid read validate again; e.g. after Clear, a
            // required combo's next read returns false and turns the border red.
            _IsValid = null;
            if (_DefaultBrush != null)
            {
                BorderBrush = _DefaultBrush;
            };
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            Validate();

        }

        public void Validate()
        {
            if (IsInputRequired)
            {
                if (this.SelectedItem == null)
                {
                    if (this._DefaultBrush == null)
                    {
                        // The original brush is saved only on the first failure, so later failures
                        // do not overwrite it with red.
                        this._DefaultBrush = this.BorderBrush;
                    }

                    _IsValid = false;

                    BorderBrush = System.Windows.Media.Brushes.Red;
                }
                else
                {
                    _IsValid = true;

                    if (this._DefaultBrush != null)
                    {
                        BorderBrush = _DefaultBrush;
                    }

                };
            }
            else
            {
                _IsValid = true;

                if (this._DefaultBrush != null)
                {
                    BorderBrush = _DefaultBrush;
                };
            }

        }
    }
}
