/*
 * UI tests of the program editor controls. Host puts a control in a shown form so that its buttons
 * can take clicks, Find picks a direct child by caption, and Raise calls protected event methods
 * through reflection. The tests cover how memory types map to the radio buttons and check box of
 * each document variant, editing, selection, line numbers and the clipboard, the name box and
 * program name rules, overstrike, the Replace dialog's button states, Quickbar history and toolbar
 * layout.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ProgramEditorControls;
using ProgramEditorResourceManager;
using Xunit;

namespace Tests
{
	public class EditorControlsTests
	{
		/// <summary>
		/// Shows the control in a form, as a host does, so that its buttons take clicks.
		/// </summary>
		private static Form Host(Control control)
		{
			// Callers dispose the returned form with using, which disposes the hosted control
			// along with it.
			Form form = new Form();
			form.Controls.Add(control);
			form.Show();
			return form;
		}

		private static T Find<T>(Control parent, string text) where T : Control
		{
			// Only direct children are searched. Single fails the test if no control, or more than
			// one, has the caption.
			return parent.Controls.OfType<T>().Single(c => c.Text == text);
		}

		/// <summary>
		/// Raises a protected On... event method as the framework does for a key press or a drop.
		/// </summary>
		private static void Raise(Control control, string method, EventArgs e)
		{
			// The lookup is on typeof(Control), so the method must be declared there, as OnClick,
			// OnKeyDown and OnDragDrop are. Invoke then runs the subclass's override.
			typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
		}

		[Fact]
		public void Z80MemoryTypeMapsToTheRadioButtonsAndAClickMarksTheDocumentModified()
		{
			ProgramDocumentControlZ80 doc = new ProgramDocumentControlZ80();
			using (Host(doc))
			{
				RadioButton ram = Find<RadioButton>(doc, GlobalResources.LoadString("MemoryRam"));
				RadioButton archive = Find<RadioButton>(doc, GlobalResources.LoadString("MemoryArchive"));
				CheckBox locked = Find<CheckBox>(doc, GlobalResources.LoadString("MemoryProtected"));
				// The loop ends on Ram, so the clicks below start from an unlocked document in
				// RAM.
				foreach (DocumentMemoryType type in new[] { DocumentMemoryType.Archived, DocumentMemoryType.ArchiveLocked, DocumentMemoryType.RamLocked, DocumentMemoryType.Ram })
				{
					doc.MemoryType = type;
					Assert.Equal(type, doc.MemoryType);
					bool inArchive = type == DocumentMemoryType.Archived || type == DocumentMemoryType.ArchiveLocked;
					// RAM is checked exactly when the type is not archived, and the lock box is
					// checked for both locked types.
					Assert.Equal(new[] { !inArchive, inArchive, type == DocumentMemoryType.RamLocked || type == DocumentMemoryType.ArchiveLocked },
						new[] { ram.Checked, archive.Checked, locked.Checked });
				}
				// Modified is cleared first, so the true value at the end comes from the two
				// simulated clicks alone.
				doc.ClearModified();
				Raise(archive, "OnClick", EventArgs.Empty);
				Raise(locked, "OnClick", EventArgs.Empty);
				Assert.Equal(DocumentMemoryType.ArchiveLocked, doc.MemoryType);
				Assert.True(doc.Modified);
			}
		}

		[Fact]
		public void NoLockKeepsRamOrArchiveAndNonFlashOnlyRam()
		{
			ProgramDocumentControlNoLock doc = new ProgramDocumentControlNoLock();
			using (Host(doc))
			{
				// The no-lock variant drops the lock: ArchiveLocked becomes Archived.
				doc.MemoryType = DocumentMemoryType.ArchiveLocked;
				Assert.Equal(DocumentMemoryType.Archived, doc.MemoryType);
				Assert.True(Find<RadioButton>(doc, GlobalResources.LoadString("MemoryArchive")).Checked);
				doc.ClearModified();
				// PerformClick acts only on a control that can be selected, which is why the
				// document is hosted in a shown form.
				Find<RadioButton>(doc, GlobalResources.LoadString("MemoryRam")).PerformClick();
				Assert.Equal(DocumentMemoryType.Ram, doc.MemoryType);
				Assert.True(doc.Modified);
			}

			// This variant has no memory buttons at all (ButtonBase covers both radio buttons and
			// check boxes), and it turns Archived into Ram.
			ProgramDocumentControlNonFlash nonFlash = new ProgramDocumentControlNonFlash();
			nonFlash.MemoryType = DocumentMemoryType.Archived;
			Assert.Equal(DocumentMemoryType.Ram, nonFlash.MemoryType);
			Assert.Empty(nonFlash.Controls.OfType<ButtonBase>());
		}

		[Fact]
		public void DocumentEditsTheBodyGoesToAnErrorAndNamesItsLines()
		{
			IProgramEditorDocument doc = new ProgramDocumentControlNonFlash();
			using (Host((Control)doc))
			{
				doc.Font = new Font(FontFamily.GenericMonospace, 12);
				Assert.Equal(12, doc.TextBody.Font.Size);
				doc.Text = "Disp 1\nDisp 2\nPause";
				Assert.Equal("Disp 1\nDisp 2\nPause", doc.TextBody.Text);
				doc.ClearModified();

				// In "Disp 1\nDisp 2\nPause" index 12 is the "2" and index 14 is the P of Pause,
				// so the line numbers are 1, 2 and 3. InsertText then replaces the one selected
				// character with "42".
				doc.GoToInputPosition(12, 1);
				Assert.Equal(new[] { 12, 1 }, new[] { doc.SelectionStart, doc.SelectionLength });
				Assert.Equal(new[] { 1, 2, 3 }, new[] { doc.GetLineNumber(0), doc.GetLineNumber(12), doc.GetLineNumber(14) });
				doc.InsertText("42");
				Assert.Equal("Disp 1\nDisp 42\nPause", doc.Text);
				Assert.True(doc.Modified);

				// Trace: cutting "Disp " leaves "1\nDisp 42\nPause", pasting it at the end appends
				// "Disp ", and copying, deleting and pasting back the leading "1" leaves the text
				// as it was. This uses the system clipboard.
				doc.GoToInputPosition(0, 5);
				doc.Cut();
				doc.GoToInputPosition(doc.Text.Length, 0);
				doc.Paste();
				doc.GoToInputPosition(0, 1);
				doc.Copy();
				doc.Delete();
				doc.Paste();
				Assert.Equal("1\nDisp 42\nPauseDisp ", doc.Text);
			}
		}

		[Fact]
		public void NameBoxChangesTheDocumentNameAndRaisesOnNameChanged()
		{
			ProgramDocumentControlZ80 doc = new ProgramDocumentControlZ80();
			int changes = 0;
			doc.OnNameChanged += delegate { changes++; };
			// Setting the name from code shows it upper-cased in the name box and raises
			// OnNameChanged once, but does not mark the document modified.
			doc.DocumentName = TIProgramName.CreateName("prog", true);
			TextBox box = doc.Controls.OfType<TextBox>().Single();
			Assert.Equal("PROG", box.Text);
			Assert.Equal(1, changes);
			Assert.False(doc.Modified);

			// Typing into the name box renames the document, raises the event again and marks the
			// document modified.
			box.Text = "GAME";
			Assert.Equal("GAME", doc.DocumentName.FullName);
			Assert.Equal(2, changes);
			Assert.True(doc.Modified);
		}

		[Fact]
		public void ProgramNamesSplitFoldersLimitLengthsAndSpellFileNames()
		{
			TIProgramName z80 = TIProgramName.CreateName("prgm1", true);
			Assert.IsType<TIProgramNameZ80>(z80);
			Assert.Equal("PRGM1", z80.FullName);
			Assert.True(z80.ValidateName());
			// Both an empty name and the nine-character "ABCDEFGHI" fail validation.
			z80.DisplayName = "";
			Assert.False(z80.ValidateName());
			z80.DisplayName = "ABCDEFGHI";
			Assert.False(z80.ValidateName());

			// A 68k name is split at the backslash: DisplayName holds the part after it and
			// FullName keeps the folder.
			TIProgramName k68 = TIProgramName.CreateName("games\\tetris", false);
			Assert.IsType<TIProgramName68k>(k68);
			Assert.Equal("tetris", k68.DisplayName);
			Assert.Equal("games\\tetris", k68.FullName);
			Assert.True(k68.ValidateName());
			// A nine-character folder and a nine-character name both fail validation.
			k68.FullName = "folder123\\a";
			Assert.False(k68.ValidateName());
			k68.FullName = "main\\abcdefghi";
			Assert.False(k68.ValidateName());

			k68.FullName = "main\\a\u02C6b";
			Assert.Equal("a_theta_b", k68.FileName);
		}

		[Fact]
		public void InsertKeyTogglesOverstrikeThroughTheDocument()
		{
			ProgramDocumentControlBase doc = new ProgramDocumentControlNonFlash();
			using (Host(doc))
			{
				int changes = 0;
				doc.OverstrikeModeChanged += delegate { changes++; };
				doc.Text = "abc";
				doc.GoToInputPosition(1, 0);

				// The Insert key is raised on the text body, not on the document, and the document
				// still flips OverstrikeMode. In overstrike the caret selects one character, so
				// InsertText replaces the b with X.
				Raise(doc.TextBody, "OnKeyDown", new KeyEventArgs(Keys.Insert));
				Assert.True(doc.OverstrikeMode);
				Assert.Equal(1, doc.SelectionLength);
				doc.InsertText("X");
				Assert.Equal("aXc", doc.Text);

				// Turning overstrike off again clears the one-character selection. Each toggle
				// raises OverstrikeModeChanged, which makes two in total.
				Raise(doc.TextBody, "OnKeyDown", new KeyEventArgs(Keys.Insert));
				Assert.False(doc.OverstrikeMode);
				Assert.Equal(0, doc.SelectionLength);
				Assert.Equal(2, changes);
			}
		}

		[Fact]
		public void ReplaceDialogEnablesItsButtonsByTheTextsAndRaisesItsEvents()
		{
			using (ReplaceDialog dialog = new ReplaceDialog())
			{
				dialog.Show();
				Button findNext = Find<Button>(dialog, "Find &Next");
				Button replace = Find<Button>(dialog, "&Replace");
				Button replaceAll = Find<Button>(dialog, "Replace &All");
				Func<bool[]> enabled = () => new[] { findNext.Enabled, replace.Enabled, replaceAll.Enabled };

				// All three buttons stay disabled until there is text to find. Replace and Replace
				// All also need replacement text, while Find Next needs only the find text.
				Assert.Equal(new[] { false, false, false }, enabled());
				dialog.TextToReplaceWith = "b";
				Assert.Equal(new[] { false, false, false }, enabled());
				dialog.TextToFind = "a";
				Assert.Equal(new[] { true, true, true }, enabled());
				dialog.TextToReplaceWith = "";
				Assert.Equal(new[] { true, false, false }, enabled());

				string raised = "";
				dialog.FindNext += delegate { raised += "F"; };
				dialog.Replace += delegate { raised += "R"; };
				dialog.ReplaceAll += delegate { raised += "A"; };
				// The replacement text is restored so that all three buttons are enabled, because
				// PerformClick does nothing on a disabled button.
				dialog.TextToReplaceWith = "b";
				findNext.PerformClick();
				replace.PerformClick();
				replaceAll.PerformClick();
				Assert.Equal("FRA", raised);
			}
		}

		[Fact]
		public void QuickbarSlotKeepsTheLastSevenDropsAndRoundTripsItsHistory()
		{
			QuickbarSlot slot = new QuickbarSlot();
			int changes = 0;
			slot.ListChanged = delegate { changes++; };
			// Eight drops, each raising ListChanged once. Only the last seven are kept, oldest
			// first, so f1 is dropped and the latest drop is selected.
			for (int i = 1; i <= 8; i++)
			{
				DataObject data = new DataObject(new FunctionDragDropObject("f" + i));
				Raise(slot, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None));
			}
			Assert.Equal(8, changes);
			Assert.Equal("f8", slot.SelectedString);
			ArrayList history = slot.SaveHistory();
			Assert.Equal(new[] { "f2", "f3", "f4", "f5", "f6", "f7", "f8" }, history.Cast<string>());

			QuickbarSlot other = new QuickbarSlot();
			// Loading one slot's history into a new slot saves back an equal list.
			other.LoadHistory(history);
			Assert.Equal(history, other.SaveHistory());
		}

		[Fact]
		public void ToolbarManagerPlacesButtonsAndSeparatorsLeftToRight()
		{
			Panel bar = new Panel();
			TIToolbarManager toolbar = new TIToolbarManager(bar, new Size(60, 24), new Point(4, 2));
			Control first = toolbar.AddButton("Check");
			toolbar.AddSeparator();
			Control second = toolbar.AddButton("Replace");

			Assert.Equal(new[] { typeof(TIButton), typeof(TIToolbarSeparator), typeof(TIButton) }, bar.Controls.Cast<Control>().Select(c => c.GetType()));
			// Buttons are 60 by 24 and start at (4, 2). The separator is 15 wide, so the next
			// button starts at 4 + 60 + 15 = 79.
			Assert.Equal(new[] { new Rectangle(4, 2, 60, 24), new Rectangle(64, 2, 15, 24), new Rectangle(79, 2, 60, 24) },
				bar.Controls.Cast<Control>().Select(c => c.Bounds));
			Assert.Equal(new[] { "Check", "Replace" }, new[] { first.Text, second.Text });
		}
	}
}
