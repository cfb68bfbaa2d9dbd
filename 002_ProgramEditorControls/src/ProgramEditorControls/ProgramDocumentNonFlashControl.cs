using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ProgramEditorResourceManager;

namespace ProgramEditorControls
{
	/// <summary>
	/// Summary description for ProgramDocumentControlNonFlash.
	/// </summary>
	public class ProgramDocumentControlNonFlash : ProgramDocumentControlBase
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ProgramDocumentControlNonFlash()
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
            			this.SuspendLayout();
            			// 
            			// ProgramDocumentControlNonFlash
            			// 
            			this.Name = "ProgramDocumentControlNonFlash";
            			this.Size = new System.Drawing.Size(520, 384);
            			this.ResumeLayout(false);
            	}
		#endregion

		override public DocumentMemoryType MemoryType
		{
			get
			{
				return DocumentMemoryType.Ram;
			}

			set
			{
			}
		}
	}
}
