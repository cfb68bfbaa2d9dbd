/*
 * A flat, self-painted toolbar button that tracks hover and press state from mouse events and
 * repaints whenever that state or an appearance property changes. The mouse handlers set
 * _bMouseOver and _bMouseButtonPressed and call Invalidate. OnPaint reads those flags to decide
 * whether to lay a translucent tint and a border over the background, and whether to nudge the
 * content by one pixel. An optional image from ImageList is chosen by the Enabled state and drawn
 * at the left, and the text is drawn to its right, both centred vertically.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ProgramEditorControls
{
    public class TIButton : Control
    {
        //Properties
        protected bool _bMouseOver = false;
        /// <summary>
        /// True from the first mouse-down until that same button is released; while set, the button
        /// paints tinted and bordered but without the hover nudge.
        /// </summary>
        protected bool _bMouseButtonPressed = false;
        /// <summary>
        /// The button that started the current press; releases of any other button do not end the
        /// press.
        /// </summary>
        protected MouseButtons _buttonExpected = MouseButtons.None;
        protected Color _colorBorder = Color.Purple;
        protected Color _colorBlendFill = Color.Purple;

        protected ImageList _images = null;
        /// <summary>
        /// -1 means no image for this state; OnPaint also ignores indexes past the end of the list.
        /// </summary>
        protected int _imageIndexEnabled = -1;
        protected int _imageIndexDisabled = -1;

        public TIButton()
        {
            CreateTIButton();
        }
        private void CreateTIButton()
        {
            _bMouseButtonPressed = false;
            _bMouseOver = false;

            _colorBlendFill = Color.Purple;
            _colorBorder = Color.Purple;

            _imageIndexDisabled = -1;
            _imageIndexEnabled = -1;
            _images = null;

            _buttonExpected = MouseButtons.None;

            // With double buffering, all painting in WM_PAINT and user paint, OnPaint draws the
            // whole surface, background included, in one buffered pass.
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.UserPaint, true);

            this.SetStyle(ControlStyles.StandardDoubleClick, false);
            // Not selectable, so clicking the button does not take keyboard focus.
            this.SetStyle(ControlStyles.Selectable, false);

             
        }
        [Category("Appearance")]
        public Color BorderColor
        {
            get { return _colorBorder;}
            set
            {
                // Each appearance setter repaints only when the value really changes.
                if ( value != _colorBorder )
                {
                    _colorBorder = value;
                    Invalidate();
                }
            }
        }
        [Category("Appearance")]
        public Color BlendFillColor
        {
            get { return _colorBlendFill;}
            set
            {
                if ( value != _colorBlendFill )
                {
                    _colorBlendFill = value;
                    Invalidate();
                }
            }
        }
        [Category("Appearance"),
        DefaultValue(null),
        ]
        public ImageList ImageList
        {
            get { return _images; }
            set
            {
                if ( _images != value )
                {
                    _images = value;
                    Invalidate();
                }
            }
        }
        [Category("Appearance"),
        DefaultValue(-1)
        ]
        public int ImageIndexEnabled
        {
            get
            {
                return _imageIndexEnabled;

            }
            set
            {
                if (_imageIndexEnabled != value)
                {
                    _imageIndexEnabled = value;
                    Invalidate();
                }
            }
        }
        [Category("Appearance"),
        DefaultValue(-1)
        ]
        public int ImageIndexDisabled
        {
            get
            {
                return _imageIndexDisabled;
            }
            set
            {
                if ( _imageIndexDisabled != value )
                {
                    _imageIndexDisabled = value;
                    Invalidate();
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the first button pressed is recorded; pressing a second button while one is
            // held changes nothing.
            if ( !_bMouseButtonPressed)
            {
                _buttonExpected = e.Button;
                _bMouseButtonPressed = true;
                this.Invalidate();
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if ( _bMouseButtonPressed)
            {
                if ( e.Button == _buttonExpected )
                {
                    _bMouseButtonPressed = false;
                    _buttonExpected = MouseButtons.None;
                    this.Invalidate();
                }
                else
                {
                    // A release of some other button re-takes mouse capture, so the later release
                    // of the expected button still reaches this control even if the pointer has
                    // moved off it.
                    Capture=true;
                }
            }
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // During capture, moves keep arriving after the pointer leaves, so hover is recomputed
            // from the client rectangle instead of relying only on enter and leave.
            bool bTempMouseOver = this.ClientRectangle.Contains(new Point(e.X, e.Y));
            if ( _bMouseOver != bTempMouseOver )
            {
                _bMouseOver = bTempMouseOver;
                this.Invalidate();
            }
            base.OnMouseMove(e);
        }


        protected override void OnMouseEnter(EventArgs e)
        {
            _bMouseOver = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _bMouseOver = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush backColorBrush = new SolidBrush(this.BackColor);
            // let's blend a 25% fill color with standard...
            SolidBrush blendFillBrush = new SolidBrush(Color.FromArgb(64, _colorBlendFill)); // 64/256 = 25%
            SolidBrush fontBrush;
            if (this.Enabled)
            {
                fontBrush = new SolidBrush(this.ForeColor);
            }
            else
            {
                fontBrush = new SolidBrush(Color.DarkSlateGray);
            }
            e.Graphics.FillRectangle(backColorBrush, 0, 0, this.Size.Width, this.Size.Height); // base it all on backcolor, default button background...

            bool bAdjustContent = false;
            // Hover without a press sets bAdjustContent, which shifts the image and text up and
            // left by one pixel. A press keeps them in their resting place, so pressing appears to
            // push the content back down.
            if ( _bMouseOver || _bMouseButtonPressed)
            {
                if ( !_bMouseButtonPressed)
                {
                    bAdjustContent = true;

                }

                e.Graphics.FillRectangle(blendFillBrush, 0, 0, this.Size.Width, this.Size.Height); // if mouse or mouse down, un-hilight in blend

                // draw border...
                Pen borderPen = new Pen(_colorBorder, 1.0f);
                e.Graphics.DrawRectangle(borderPen, 0, 0, Size.Width - 1, Size.Height - 1);
            }
            // Left margin for the content; 2 when hovered and not pressed.
            int xpos = 3;

            Image drawImage = null;
            // When enabled, only the enabled index is used. When disabled, the disabled index is
            // preferred and the enabled image is the fallback. With no usable index nothing is
            // drawn and the text keeps xpos 3.
            if ( _images != null)
            {
                if (this.Enabled)
                {
                    if (_imageIndexEnabled != -1 && _imageIndexEnabled < _images.Images.Count)
                    {
                        drawImage = _images.Images[_imageIndexEnabled];
                    }
                }
                else
                {
                    if (_imageIndexDisabled != -1 && _imageIndexDisabled < _images.Images.Count)
                    {
                        drawImage = _images.Images[_imageIndexDisabled];
                    }
                    else if (_imageIndexEnabled != -1 && _imageIndexEnabled < _images.Images.Count)
                    {
                        drawImage = _images.Images[_imageIndexEnabled];
                    }
                }
            }
            if ( drawImage != null)
            {
                // Centres the image vertically with a minimum top gap of 3. Height 24 with a
                // 16-pixel image gives a gap of 8 / 2 = 4. A 22-pixel image gives 1, which is
                // raised to 3. On hover both values then drop by one.
                int remainingHeight = Size.Height - drawImage.Size.Height;
                int halfValue = remainingHeight / 2;
                if ( halfValue < 3)
                {
                    halfValue = 3;
                }
                if ( bAdjustContent )
                {
                    xpos--;
                    halfValue--;
                }
                e.Graphics.DrawImage(drawImage, xpos, halfValue);
                // The text starts 2 pixels after the image: xpos 3 with a 16-pixel image gives
                // text at x 21.
                xpos += drawImage.Size.Width + 2; // a bit of a buffer
            }
            float remainingTextHeight;
            float textYpos;
            // The text is centred on the font's line height, so an empty Text draws nothing,
            // leaving only the image.
            if ( this.Text.Length > 0)
            {
                remainingTextHeight = Size.Height - Font.GetHeight(e.Graphics);
                textYpos = remainingTextHeight / 2f;
                if ( bAdjustContent )
                {
                    textYpos--;
                }

                e.Graphics.DrawString(Text, Font, fontBrush, new PointF(xpos, textYpos));
            }
            base.OnPaint (e);
        }
    }
}
