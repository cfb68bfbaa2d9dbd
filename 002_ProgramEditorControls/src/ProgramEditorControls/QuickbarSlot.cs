/*
 * A slot shows a key label above a drop-down list of function texts, and the list grows when a
 * FunctionDragDropObject is dropped on the slot. A drop appends the text, keeps at most seven
 * entries by removing the oldest, selects the newest, then raises ListChanged. SaveHistory and
 * LoadHistory copy the list out and put one back in.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ProgramEditorControls
{
	/// <summary>
	/// Summary description for QuickbarSlot.
	/// </summary>
	public class QuickbarSlot : UserControl
	{
		/// <summary>
		/// On the eighth drop, dragDrop removes index 0, the oldest entry, which leaves seven.
		/// </summary>
		private const int MaximumHistorySize = 7;

		private Label			_lblKeyName;
		private ComboBox		_boxFunction;

		/// <summary>
		/// This is a public delegate field rather than an event; it is invoked with null sender and
		/// null args after each accepted drop.
		/// </summary>
		public EventHandler ListChanged;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public QuickbarSlot()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			Color qbBackColor = SystemColors.Control;
			BackColor = qbBackColor;

			DragDrop		+= new DragEventHandler(dragDrop);
			DragEnter		+= new DragEventHandler(dragEnter);
			DragOver		+= new DragEventHandler(dragOver);
			DragLeave		+= new EventHandler(dragLeave);
			
			// Without this, Windows Forms raises none of the drag events wired above.
			AllowDrop		= true;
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
            			this._lblKeyName = new System.Windows.Forms.Label();
            			this._boxFunction = new System.Windows.Forms.ComboBox();
            			this.SuspendLayout();
            			// 
            			// _lblKeyName
            			// 
            			this._lblKeyName.Location = new System.Drawing.Point(0, 0);
            			this._lblKeyName.Name = "_lblKeyName";
            			this._lblKeyName.Size = new System.Drawing.Size(20, 16);
            			this._lblKeyName.TabIndex = 0;
            			this._lblKeyName.Text = "F5";
            			// 
            			// _boxFunction
            			// 
            			this._boxFunction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            			this._boxFunction.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            			this._boxFunction.Location = new System.Drawing.Point(0, 16);
            			this._boxFunction.Name = "_boxFunction";
            			this._boxFunction.Size = new System.Drawing.Size(88, 24);
            			this._boxFunction.TabIndex = 1;
            			// 
            			// QuickbarSlot
            			// 
            			this.BackColor = System.Drawing.SystemColors.Control;
            			this.Controls.Add(this._boxFunction);
            			this.Controls.Add(this._lblKeyName);
            			this.Name = "QuickbarSlot";
            			this.Size = new System.Drawing.Size(104, 40);
            			this.ResumeLayout(false);
            	}
		#endregion

		[DefaultValue("F5")]
		public string KeyText
		{
			get {return _lblKeyName.Text;}
			set {_lblKeyName.Text = value;}
		}

		/// <summary>
		/// Returns a new list, so changing it does not touch the combo box items.
		/// </summary>
		public ArrayList SaveHistory()
		{
			ArrayList ret = new ArrayList();

			foreach(object s in _boxFunction.Items)
				ret.Add(s);

			return ret;
		}

		/// <summary>
		/// Replaces every entry; BeginUpdate and EndUpdate stop the box redrawing after each Add.
		/// Items.Clear also clears the selection, and it is not restored here.
		/// </summary>
		public void LoadHistory(ArrayList history)
		{
			_boxFunction.BeginUpdate();
			_boxFunction.Items.Clear();
			foreach(object s in history)
				_boxFunction.Items.Add(s);
			_boxFunction.EndUpdate();
		}

		public int SelectedIndex
		{
			get {return _boxFunction.SelectedIndex;}
			set {_boxFunction.SelectedIndex = value;}
		}

		public string SelectedString
		{
			// Reads the item at SelectedIndex, so an item must be selected first.
			get {return _boxFunction.Items[SelectedIndex].ToString();}
		}

		/// <summary>
		/// Applies only to the combo box; the key label keeps its own font.
		/// </summary>
		public Font Font
		{
			get {return _boxFunction.Font;}
			set {_boxFunction.Font = value;}
		}

		private void dragDrop(object sender,DragEventArgs e)
		{
			// Repeats the dragOver check because a drop can carry other data; anything that is not
			// a function object is ignored.
			if(e.Data.GetDataPresent(typeof(FunctionDragDropObject)))
				e.Effect = DragDropEffects.Copy;
			else
			{
				e.Effect = DragDropEffects.None;
				return;
			}

			FunctionDragDropObject tmp = (FunctionDragDropObject)e.Data.GetData(typeof(FunctionDragDropObject));
			_boxFunction.Items.Add(tmp.Text);

			if(_boxFunction.Items.Count > MaximumHistorySize)
				_boxFunction.Items.RemoveAt(0);

			_boxFunction.SelectedIndex = _boxFunction.Items.Count - 1;

			ListChanged(null,null);
		}

		private void dragEnter(object sender,DragEventArgs e)
		{
			// Entering uses the same rule as hovering, so the cursor shows Copy only for function
			// objects.
			dragOver(sender,e);
		}

		private void dragOver(object sender,DragEventArgs e)
		{
			if(e.Data.GetDataPresent(typeof(FunctionDragDropObject)))
				e.Effect = DragDropEffects.Copy;
			else
				e.Effect = DragDropEffects.None;
		}

		private void dragLeave(object sender,EventArgs e)
		{}
	}

	public class FunctionDragDropObject
	{
		private string _text;

		public string Text {get {return _text;}}

		public FunctionDragDropObject(string text)
		{
			_text = text;
		}
	}
}
