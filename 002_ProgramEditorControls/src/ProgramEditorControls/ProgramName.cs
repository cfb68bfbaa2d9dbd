/*
 * Holds a program's name in one of two forms, chosen by whether the full name contains a
 * backslash. CreateName builds a flat name, optionally upper-cased, when there is no backslash and
 * a folder-plus-name otherwise, then assigns FullName so the subclass parses it. Each form gives a
 * display name, a file name converted from the PC font to ASCII tokens, and a length check.
 */
using System;
using TITokensAndFonts;

namespace ProgramEditorControls
{
	public abstract class TIProgramName
	{
		public abstract string FullName {get;set;}
		public abstract string DisplayName {get;set;}
		public abstract string FileName {get;}

		public static TIProgramName CreateName(string fullName,bool bForceUpperCase)
		{
			TIProgramName ret;

			// For example, "prgm" gives the flat form (stored as "PRGM" when forcing upper case),
			// while "main\prgm" gives the folder form.
			if(fullName.LastIndexOf('\\') == -1)
				ret = new TIProgramNameZ80(bForceUpperCase);
			else
				ret = new TIProgramName68k();

			ret.FullName = fullName;

			return ret;
		}
		public abstract bool ValidateName();
	}

	public class TIProgramNameZ80 : TIProgramName
	{
		/// <summary>
		/// DisplayName and FullName write and return this same field, so the two are
		/// interchangeable.
		/// </summary>
		protected string _strName;
		protected bool _bForceUpperCase;

		public TIProgramNameZ80(bool bForceUpperCase)
		{
			_strName = "UNNAMED";
			_bForceUpperCase = bForceUpperCase;
		}

		public override string DisplayName
		{
			get {return _strName;}
			set
			{
				if(_bForceUpperCase)
					_strName = TokensAndFonts.SafeToUpper(value);
				else
					_strName = value;
			}
		}

		public override string FullName
		{
			get {return _strName;}
			set
			{
				if(_bForceUpperCase)
					_strName = TokensAndFonts.SafeToUpper(value);
				else
					_strName = value;
			}
		}

		public override string FileName
		{
			get {return TokensAndFonts.ConvertPCFontToAsciiTokens(_strName,TIPCFont.OS_68k_92P);}
		}

		/// <summary>
		/// Accepts 1 to 8 characters, counted after any upper-casing.
		/// </summary>
		public override bool ValidateName()
		{
			if(_strName.Length <= 0)
				return false;
			if(_strName.Length > 8)
				return false;
			return true;
		}
	}

	public class TIProgramName68k : TIProgramName
	{
		protected string _strName,_strFolder;

		public TIProgramName68k()
		{
			_strFolder = "main";
			_strName = "Unnamed";
		}

		public override string DisplayName
		{
			get {return _strName;}
			set {_strName = value;}
		}

		public override string FileName
		{
			get {return TokensAndFonts.ConvertPCFontToAsciiTokens(_strName,TIPCFont.OS_68k_89);}
		}

		public override string FullName
		{
			get
			{
				return _strFolder+"\\"+_strName;
			}
			set
			{
				// Splits at the last backslash: "a\b\c" gives folder "a\b" and name "c"; with no
				// backslash the name goes into folder "main".
				int i = value.LastIndexOf("\\");
				if(i == -1)
				{
					_strFolder = "main";
					_strName = value;
				}
				else
				{
					_strFolder = value.Substring(0,i);
					_strName = value.Substring(i+1);
				}
			}
		}

		/// <summary>
		/// Folder and name must each be 1 to 8 characters; "main\prgm" passes, but a 9-character
		/// name fails.
		/// </summary>
		public override bool ValidateName()
		{
			if(_strFolder.Length <= 0)
				return false;
			if(_strFolder.Length > 8)
				return false;
			if(_strName.Length <= 0)
				return false;
			if(_strName.Length > 8)
				return false;
			return true;
		}
	}
}
