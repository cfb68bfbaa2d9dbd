/*
 * Lets the user choose RAM or archive storage for a program document with two radio buttons, and
 * maps that choice to and from DocumentMemoryType. A click on either button sets the inherited
 * _bModified flag, while MemoryType reads the choice from the button states or sets those states.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ProgramEditorResourceManager;

namespace ProgramEditorControls
{
	/// <summary>
	/// Summary description for ProgramDocumentControlNoLock.
	/// </summary>
	public class ProgramDocumentControlNoLock : ProgramDocumentControlBase
	{
		private System.Windows.Forms.RadioButton _radioRAM;
		private System.Windows.Forms.RadioButton _radioArchive;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ProgramDocumentControlNoLock()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            			this._radioRAM = new System.Windows.Forms.RadioButton();
            			this._radioArchive = new System.Windows.Forms.RadioButton();
            			this.SuspendLayout();
            			// 
            			// _radioRAM
            			// 
            			this._radioRAM.Checked = true;
            			this._radioRAM.Click += new System.EventHandler(this.onMemoryTypeChanged);
            			this._radioRAM.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            			this._radioRAM.Font = new System.Drawing.Font("Ti92Pluspc", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            			this._radioRAM.Location = new System.Drawing.Point(184, 8);
            			this._radioRAM.Name = "_radioRAM";
            			this._radioRAM.Size = new System.Drawing.Size(64, 16);
            			this._radioRAM.TabIndex = 2;
            			this._radioRAM.TabStop = true;
            			this._radioRAM.Text = GlobalResources.LoadString("MemoryRam");
            			// 
            			// _radioArchive
            			// 
            			this._radioArchive.Click += new System.EventHandler(this.onMemoryTypeChanged);
            			this._radioArchive.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            			this._radioArchive.Font = new System.Drawing.Font("Ti92Pluspc", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            			this._radioArchive.Location = new System.Drawing.Point(256, 8);
            			this._radioArchive.Name = "_radioArchive";
            			this._radioArchive.Size = new System.Drawing.Size(80, 16);
            			this._radioArchive.TabIndex = 3;
            			this._radioArchive.Text = GlobalResources.LoadString("MemoryArchive");
            			// 
            			// ProgramDocumentControlNoLock
            			// 
            			this.Controls.Add(this._radioArchive);
            			this.Controls.Add(this._radioRAM);
            			this.Name = "ProgramDocumentControlNoLock";
            			this.Size = new System.Drawing.Size(520, 384);
            			this.ResumeLayout(false);
            	}
		#endregion

		/// <summary>
		/// This is wired to Click rather than CheckedChanged, so only clicks mark the document
		/// modified; setting MemoryType from code does not.
		/// </summary>
		protected void onMemoryTypeChanged(object sender,System.EventArgs e)
		{
			_bModified = true;
		}

		override public DocumentMemoryType MemoryType
		{
			get 
			{
				// Only two results are possible, so a locked type set earlier reads back unlocked:
				// setting RamLocked later reads back as Ram.
				if(_radioArchive.Checked)
					return DocumentMemoryType.Archived;
				else
					return DocumentMemoryType.Ram;
			}

			set
			{
				// Each locked type shares a button with its unlocked type; a value not listed here
				// leaves both buttons as they are.
				switch(value)
				{
					case DocumentMemoryType.Archived:
					case DocumentMemoryType.ArchiveLocked:
					{
						_radioRAM.Checked = false;
						_radioArchive.Checked = true;
						break;
					}
					case DocumentMemoryType.Ram:
					case DocumentMemoryType.RamLocked:
					{
						_radioArchive.Checked = false;
						_radioRAM.Checked = true;
						break;
					}
				}
			}
		}
	}
}
