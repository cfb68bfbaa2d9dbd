/*
 * Lays out toolbar controls from left to right on a parent control. Each AddButton or AddSeparator
 * places a new control at a running position and then moves that position right by the control's
 * width.
 */
using System.Windows.Forms;
using System.Drawing;

namespace ProgramEditorControls
{
    /// <summary>
    /// This class manages insertion of new toolbars
    /// </summary>
    public class TIToolbarManager
    {
        private System.Drawing.Size _size;
        /// <summary>
        /// Where the next control goes; only X advances, so every control shares the start row.
        /// </summary>
        private System.Drawing.Point _currentPosition;
        private System.Windows.Forms.Control _parent;
        public TIToolbarManager(System.Windows.Forms.Control parentControl, System.Drawing.Size buttonSize, System.Drawing.Point startPosition )
        {
            _currentPosition = startPosition;
            _size = buttonSize;
            _parent = parentControl;

        }
        public Control AddButton(string buttonText)
        {
            // The shorter overloads pass -1 for absent image indexes and an empty string for
            // absent text.
            return AddButton(null, -1, -1, buttonText);
        }
        public Control AddButton(ImageList images, int indexEnabled)
        {
            return AddButton(images, indexEnabled, -1, "");
        }
        public Control AddButton(ImageList images, int indexEnabled, int indexDisabled)
        {
            return AddButton(images, indexEnabled, indexDisabled, "");
        }
        /// <summary>
        /// Starting at (0,0) with 24x24 buttons, two buttons land at x 0 and 24, a separator at 48,
        /// and the next button at 63. The created button is returned so the caller can attach
        /// handlers.
        /// </summary>
        public Control AddButton(ImageList images, int indexEnabled, int indexDisabled, string buttonText)
        {
            TIButton newButton = new TIButton();
            newButton.BlendFillColor = Color.Purple;
            newButton.BorderColor = Color.Purple;
            newButton.ImageIndexDisabled = indexDisabled;
            newButton.ImageIndexEnabled = indexEnabled;
            newButton.ImageList = images;
            newButton.Text = buttonText;
            newButton.Location = _currentPosition;
            newButton.Size = _size;
            _currentPosition.X += _size.Width;
            _parent.Controls.Add(newButton);
            return newButton;
        }
        public void AddSeparator()
        {
            TIToolbarSeparator newSeparator = new TIToolbarSeparator();
            // Separators are a fixed 15 pixels wide but take the button height, so they line up
            // with the buttons.
            newSeparator.Size = new Size(15, _size.Height);
            newSeparator.Location = _currentPosition;
            _currentPosition.X += 15;
            _parent.Controls.Add(newSeparator);
        }
    }
}
