/*
 * A find-and-replace form that does no searching itself. Its three action buttons raise FindNext,
 * Replace and ReplaceAll with the dialog as sender, and the subscriber reads TextToFind,
 * TextToReplaceWith and MatchCase. The constructor calls InitializeEvents after
 * InitializeComponent because the handlers attach to controls that InitializeComponent creates.
 * Which buttons are enabled follows the two text boxes: Find Next needs find text, while Replace
 * and Replace All need both texts.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ProgramEditorControls
{
	/// <summary>
	/// Summary description for ReplaceDialog.
	/// </summary>
	public class ReplaceDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox _txtFind;
		private System.Windows.Forms.Button _btnFindNext;
		private System.Windows.Forms.Button _btnCancel;
		private System.Windows.Forms.CheckBox _btnMatchCase;
		private System.Windows.Forms.Button _btnReplace;
		private System.Windows.Forms.Button _btnReplaceAll;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox _txtReplace;

		/// <summary>
		/// Each event is raised only when something subscribes, with this dialog as sender so one
		/// handler can read the current settings.
		/// </summary>
		public event System.EventHandler FindNext,Replace,ReplaceAll;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ReplaceDialog()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			InitializeEvents();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            			this.label1 = new System.Windows.Forms.Label();
            			this._txtFind = new System.Windows.Forms.TextBox();
            			this._btnFindNext = new System.Windows.Forms.Button();
            			this._btnCancel = new System.Windows.Forms.Button();
            			this._btnMatchCase = new System.Windows.Forms.CheckBox();
            			this._btnReplace = new System.Windows.Forms.Button();
            			this._btnReplaceAll = new System.Windows.Forms.Button();
            			this.label2 = new System.Windows.Forms.Label();
            			this._txtReplace = new System.Windows.Forms.TextBox();
            			this.SuspendLayout();
            			// 
            			// label1
            			// 
            			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            			this.label1.Location = new System.Drawing.Point(8, 8);
            			this.label1.Name = "label1";
            			this.label1.Size = new System.Drawing.Size(64, 24);
            			this.label1.TabIndex = 0;
            			this.label1.Text = "&Find:";
            			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            			// 
            			// _txtFind
            			// 
            			this._txtFind.Location = new System.Drawing.Point(88, 8);
            			this._txtFind.Name = "_txtFind";
            			this._txtFind.Size = new System.Drawing.Size(168, 20);
            			this._txtFind.TabIndex = 1;
            			this._txtFind.Text = "";
            			// 
            			// _btnFindNext
            			// 
            			this._btnFindNext.Enabled = false;
            			this._btnFindNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            			this._btnFindNext.Location = new System.Drawing.Point(272, 8);
            			this._btnFindNext.Name = "_btnFindNext";
            			this._btnFindNext.Size = new System.Drawing.Size(88, 23);
            			this._btnFindNext.TabIndex = 4;
            			this._btnFindNext.Text = "Find &Next";
            			// 
            			// _btnCancel
            			// 
            			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            			this._btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            			this._btnCancel.Location = new System.Drawing.Point(272, 104);
            			this._btnCancel.Name = "_btnCancel";
            			this._btnCancel.Size = new System.Drawing.Size(88, 23);
            			this._btnCancel.TabIndex = 7;
            			this._btnCancel.Text = "Cancel";
            			// 
            			// _btnMatchCase
            			// 
            			this._btnMatchCase.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            			this._btnMatchCase.Location = new System.Drawing.Point(72, 64);
            			this._btnMatchCase.Name = "_btnMatchCase";
            			this._btnMatchCase.TabIndex = 8;
            			this._btnMatchCase.Text = "&Match case";
            			// 
            			// _btnReplace
            			// 
            			this._btnReplace.Enabled = false;
            			this._btnReplace.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            			this._btnReplace.Location = new System.Drawing.Point(272, 40);
            			this._btnReplace.Name = "_btnReplace";
            			this._btnReplace.Size = new System.Drawing.Size(88, 23);
            			this._btnReplace.TabIndex = 5;
            			this._btnReplace.Text = "&Replace";
            			// 
            			// _btnReplaceAll
            			// 
            			this._btnReplaceAll.Enabled = false;
            			this._btnReplaceAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            			this._btnReplaceAll.Location = new System.Drawing.Point(272, 72);
            			this._btnReplaceAll.Name = "_btnReplaceAll";
            			this._btnReplaceAll.Size = new System.Drawing.Size(88, 23);
            			this._btnReplaceAll.TabIndex = 6;
            			this._btnReplaceAll.Text = "Replace &All";
            			// 
            			// label2
            			// 
            			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            			this.label2.Location = new System.Drawing.Point(8, 32);
            			this.label2.Name = "label2";
            			this.label2.Size = new System.Drawing.Size(72, 24);
            			this.label2.TabIndex = 2;
            			this.label2.Text = "Replace &with:";
            			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            			// 
            			// _txtReplace
            			// 
            			this._txtReplace.Location = new System.Drawing.Point(88, 32);
            			this._txtReplace.Name = "_txtReplace";
            			this._txtReplace.Size = new System.Drawing.Size(168, 20);
            			this._txtReplace.TabIndex = 3;
            			this._txtReplace.Text = "";
            			// 
            			// ReplaceDialog
            			// 
            			this.AcceptButton = this._btnFindNext;
            			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            			this.CancelButton = this._btnCancel;
            			this.ClientSize = new System.Drawing.Size(376, 141);
            			this.ControlBox = false;
            			this.Controls.Add(this._txtReplace);
            			this.Controls.Add(this.label2);
            			this.Controls.Add(this._btnReplaceAll);
            			this.Controls.Add(this._btnReplace);
            			this.Controls.Add(this._btnMatchCase);
            			this.Controls.Add(this._btnCancel);
            			this.Controls.Add(this._btnFindNext);
            			this.Controls.Add(this._txtFind);
            			this.Controls.Add(this.label1);
            			this.MaximizeBox = false;
            			this.MinimizeBox = false;
            			this.Name = "ReplaceDialog";
            			this.ShowInTaskbar = false;
            			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            			this.Text = "Replace";
            			this.TopMost = true;
            			this.ResumeLayout(false);

            	}
		#endregion

		public string TextToFind
		{
			get {return _txtFind.Text;}
			set {_txtFind.Text = value;}
		}

		public string TextToReplaceWith
		{
			get {return _txtReplace.Text;}
			set {_txtReplace.Text = value;}
		}

		public bool MatchCase
		{
			get {return _btnMatchCase.Checked;}
			set {_btnMatchCase.Checked = value;}
		}

		/// <summary>
		/// This property is write-only and changes only the find box font, not the replace box
		/// font.
		/// </summary>
		public System.Drawing.Font DeviceFont
		{
			set
			{
				if(_txtFind.Font != value)
					_txtFind.Font = value;
			}
		}

		/// <summary>
		/// Each call attaches another copy of every handler, so one call per dialog gives one event
		/// per click.
		/// </summary>
		public void InitializeEvents()
		{
			_btnFindNext.Click += new EventHandler(onFindNext);
			_btnReplace.Click += new EventHandler(onReplace);
			_btnReplaceAll.Click += new EventHandler(onReplaceAll);
			_btnCancel.Click += new EventHandler(onCancel);
			_txtFind.TextChanged += new EventHandler(onTextChanged);
			_txtReplace.TextChanged += new EventHandler(onReplaceChanged);
		}

		private void onFindNext(object sender,EventArgs e)
		{
			if(FindNext != null)
				FindNext(this,e);
		}

		private void onReplace(object sender,EventArgs e)
		{
			if(Replace != null)
				Replace(this,e);
		}

		private void onReplaceAll(object sender,EventArgs e)
		{
			if(ReplaceAll != null)
				ReplaceAll(this,e);
		}

		/// <summary>
		/// Closes with DialogResult.OK in place of the Cancel set on the button, so ShowDialog
		/// returns OK.
		/// </summary>
		private void onCancel(object sender,EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Both branches re-run onReplaceChanged so the replace buttons also follow the find box:
		/// clearing the find text disables them even when replace text remains.
		/// </summary>
		private void onTextChanged(object sender,EventArgs e)
		{
			if(_txtFind.Text.Length == 0)
			{
				_btnFindNext.Enabled = false;
				onReplaceChanged(null,null);
			}
			else
			{
				_btnFindNext.Enabled = true;
				onReplaceChanged(null,null);
			}
		}

		private void onReplaceChanged(object sender,EventArgs e)
		{
			// An empty replace box turns both buttons off; replace text with an empty find box
			// also turns them off; only when both boxes have text are they on.
			if(_txtReplace.Text.Length == 0)
			{
				_btnReplace.Enabled = false;
				_btnReplaceAll.Enabled = false;
			}
			else
			{
				if(_txtFind.Text.Length == 0)
				{
					_btnReplace.Enabled = false;
					_btnReplaceAll.Enabled = false;
				}
				else
				{
					_btnReplace.Enabled = true;
					_btnReplaceAll.Enabled = true;
				}
			}
		}
	}
}
