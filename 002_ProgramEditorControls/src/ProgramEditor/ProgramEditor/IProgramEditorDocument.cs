using System;
using System.Windows.Forms;
using System.Drawing;

namespace ProgramEditorControls
{
    public enum DocumentMemoryType
    {
        Ram = 1,
        Archived = 2,
        RamLocked = 3,
        ArchiveLocked = 4,
    }
    public interface IProgramEditorDocument
    {
        string Text
        {
            get;
            set;
        }
        TIProgramName DocumentName
        {
            get;
            set;
        }
        Font Font
        {
            get;
            set;
        }
        void InsertText(string text);
        // signals the document to show that this is where the selected text is sitting
        void GoToInputPosition(int position, int length);
        // signals control to go back to input
        void GetFocus();
        // for easy pass throughs of cutting/copy/paste/delete
        void Cut();
        void Copy();
        void Paste();
        void Delete();
        // for finding out line of error...
        int GetLineNumber(int position);
        // has it been modified since last checked?
        bool Modified
        {
            get;
        }
        void ClearModified();
        // for letting the document figure out where to save/where it exists
        DocumentMemoryType MemoryType
        {
            get;
            set;
        }
        // indicates a name has changed in some way...
        event EventHandler OnNameChanged;
        // indicates insert key status changed... useful for main form
        event EventHandler OverstrikeModeChanged;
        bool OverstrikeMode
        {
            get;
        }
        // so it can set up temporary editor...
        int SelectionStart
        {
            get;
        }
        int SelectionLength
        {
            get;
        }
        // So form knows how to keep track of undo redo
        TextBoxCustom TextBody
        {
            get;
        }

   }
}
