/*
 * A RichTextBox that adds an Insert-key overstrike mode, an optional single-line mode, a
 * right-click menu and plain-text paste. Overstrike works by keeping a one-character selection, so
 * typing replaces that character. The key and selection handlers cooperate to keep that selection,
 * and _bSkipSelectionChangedOnce lets a single change through after Enter. Paste and Undo are
 * hidden with new, so they run only through a TextBoxCustom reference; the menu handlers and
 * Ctrl+Z reach them that way.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ProgramEditorControls
{
    public class TextBoxCustom : RichTextBox
    {
        private bool _bOverstrikeMode = false;
        private bool _bSkipSelectionChangedOnce = false;
        private bool _bForceSingleLine = false;
        private ContextMenu _menu;
        /// <summary>
        /// A hidden single-line RichTextBox that is never added to a parent. Pasted text goes
        /// through it so that only what a single-line box keeps is inserted.
        /// </summary>
        private RichTextBox _textBackground; // for keeping unicode to single-line portion
        public TextBoxCustom() : base()
		{
			InitializeEvents();
			this.DetectUrls = false;
            _textBackground = new RichTextBox();
            _textBackground.Multiline = false;
		}
		public event System.EventHandler OverstrikeModeChanged;
        public bool OverstrikeMode
		{
			get {return _bOverstrikeMode;}
        }
        public bool ForceSingleLine
        {
            get { return _bForceSingleLine; }
            set { _bForceSingleLine = value; }
        }

        /// <summary>
        /// Rebuilt on every right-click, so the enabled items reflect the current selection,
        /// clipboard contents and undo state.
        /// </summary>
        private void PrepareContextMenu()
        {
            _menu = new ContextMenu();
            MenuItem cmCut = new MenuItem("Cu&t",new EventHandler(onCut));
            MenuItem cmCopy = new MenuItem("&Copy",new EventHandler(onCopy));
            MenuItem cmPaste = new MenuItem("&Paste",new EventHandler(onPaste));
            MenuItem cmUndo = new MenuItem("&Undo",new EventHandler(onUndo));
            if ( this.SelectionLength > 0 )
            {
                cmCut.Enabled = true;
                cmCopy.Enabled = true;
            }
            else
            {
                cmCut.Enabled = false;
                cmCopy.Enabled = false;
            }
            cmPaste.Enabled = false;
            IDataObject iData = Clipboard.GetDataObject();
            if ( iData != null )
            {
                // Paste is enabled if the RichTextBox can paste any one of the clipboard's
                // formats.
                foreach ( string s in iData.GetFormats() )
                {
                    if ( CanPaste(DataFormats.GetFormat(s)))
                    {
                        cmPaste.Enabled = true;
                    }

                }
            }
            if ( this.CanUndo )
            {
                cmUndo.Enabled = true;
            }
            else
            {
                cmUndo.Enabled = false;
            }

            _menu.MenuItems.Add(cmCut);
            _menu.MenuItems.Add(cmCopy);
            _menu.MenuItems.Add(cmPaste);
            _menu.MenuItems.Add(cmUndo);

        }
        private void ShowContextMenu( Point position )
        {
            // _menu stays null until the first right-click builds it.
            if ( _menu == null)
            {
                return;
            }
            _menu.Show(this,position);

        }
		private void InitializeEvents()
		{
			this.KeyDown+=new KeyEventHandler(onKeyDown);
			this.SelectionChanged+=new EventHandler(onSelectionChanged);
		}

        private void onKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Insert )
            {
                // Insert is marked handled and toggles the mode. Turning it on selects one
                // character so the next keystroke replaces it; turning it off collapses the
                // selection. Listeners receive null event args.
                _bOverstrikeMode = !_bOverstrikeMode;
                e.Handled = true;
                if (_bOverstrikeMode)
                {
                    // selection is selected... it should be of length 1
                    if ( this.SelectionLength < 1 )
                    {
                        this.SelectionLength = 1;
                    }
                }
                else
                {
                    // set selection back to empty
                    this.SelectionLength = 0;
                }
                if (OverstrikeModeChanged != null)
                {
                    OverstrikeModeChanged(this,null);
                }
                return;
            }
            if (e.KeyCode == Keys.Back && _bOverstrikeMode)
            {
                // In overstrike mode, Backspace moves the one-character selection back one
                // position, clamped at 0. The key is not marked handled, so its default processing
                // still follows.
                int start = this.SelectionStart - 1;
                if ( start < 0 )
                {
                    start = 0;
                }
                this.SelectionStart = start;
                this.SelectionLength = 1;
            }
            if (e.KeyCode == Keys.Left && _bOverstrikeMode)
            {
                int start = this.SelectionStart - 1;
                if (start < 0)
                {
                    start = 0;
                }
                this.SelectionStart = start;
                this.SelectionLength = 1;
            }
            // In multi-line overstrike mode, Enter collapses the selection so a newline is
            // inserted rather than replacing a character. The skip flag stops onSelectionChanged
            // from widening the selection back to 1.
            if (e.KeyCode == Keys.Enter && _bOverstrikeMode && !_bForceSingleLine)
            {
                _bSkipSelectionChangedOnce = true;
                this.SelectionLength = 0;
            }
            // Only a plain Ctrl+Z is taken here, and it is routed to the Undo below rather than to
            // native handling.
            if ( e.Modifiers == Keys.Control && e.KeyCode == Keys.Z )
            {
                e.Handled = true;
                this.Undo();
            }

            // In single-line mode Enter is swallowed, so no line break can be typed.
            if (e.KeyCode == Keys.Enter && _bForceSingleLine)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Keeps the overstrike rule after every selection change: the selection is never empty
        /// while the mode is on.
        /// </summary>
        private void onSelectionChanged(object sender, EventArgs e)
        {
            if (_bSkipSelectionChangedOnce)
            {
                _bSkipSelectionChangedOnce = false;
                return;
            }
            if (_bOverstrikeMode)
            {
                if ( this.SelectionLength < 1 )
                {
                    this.SelectionLength = 1;
                }
            }
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Only the right button builds and shows the menu, at the click point in client
            // coordinates.
            if (e.Button == MouseButtons.Right)
            {
                this.PrepareContextMenu();
                this.ShowContextMenu(new Point(e.X, e.Y));
            }

            base.OnMouseUp(e);
        }
        // handle contextMenu
        private void onCut(object sender, EventArgs e)
        {
            this.Cut();
        }
        private void onCopy(object sender, EventArgs e)
        {
            this.Copy();
        }
        private void onPaste( object sender, EventArgs e)
        {
            this.Paste();
        }
        private void onUndo(object sender, EventArgs e)
        {
            this.Undo();
        }
        /// <summary>
        /// Paste the text contents of the Clipboard into the current control.
        /// If _bForceSingleLine is true, the text is first passed through a single-line box.
        /// </summary>
        public new void Paste()
        {
            // Only text formats are read, preferring UnicodeText, so rich formatting is never
            // pasted. No clipboard object or no data leaves the box unchanged. The text replaces
            // the current selection.
            IDataObject iData = Clipboard.GetDataObject();
            if (iData == null)
            {
                return;
            }
            string sDataFormat = null;
            if (iData.GetDataPresent(DataFormats.UnicodeText))
            {
                sDataFormat = DataFormats.UnicodeText;
            }
            else
            {
                sDataFormat = DataFormats.Text;
            }
            object data = iData.GetData(sDataFormat);
            if (data == null)
            {
                return;
            }
            string sDataString = data.ToString();

            if (_bForceSingleLine)
            {
                // strip lines to one...
                _textBackground.Text = "";
                // Clearing first ensures the background box holds only the new clipboard text
                // before it is copied across.
                _textBackground.SelectedText = sDataString;
                this.SelectedText = _textBackground.Text;
            }
            else
            {
                this.SelectedText = sDataString;

            }
        }

        /// <summary>
        /// undo, and prevent moving views up if not necessary.
        /// </summary>
        public new void Undo()
        {
            // After undoing, if the caret is within the last two characters of the text, the view
            // is scrolled to the start and then back to the caret. For 100 characters, a caret at
            // 98 or later triggers this, while a caret at 97 leaves the view as it is.
            base.Undo();

            int mSelStart = SelectionStart;
            if (mSelStart >= (Text.Length - 2))
            {
                SelectionStart = 0;
                this.ScrollToCaret();
                SelectionStart = mSelStart;
                ScrollToCaret();
            }

        }



    }
}
