/*
 * Keeps a list of opened files, newest first, as a menu whose subitems reopen a file through the
 * supplied delegate. The constructor loads the list from HKCU\Software\<app>\RecentFiles. AddFile
 * moves or puts a file at the top of both RecentFiles and the submenu. Save writes the list back
 * with number 0 as the newest entry.
 */
using System;
using System.Collections.Specialized;
using Microsoft.Win32;
using System.Windows.Forms;
using PABCSystem;

namespace CompilerIDE
{
public class RecentMenu : ToolStripMenuItem {
	internal string RegAppName;
	public StringCollection RecentFiles;
	internal RecentOpenFile OpenProc;
	internal const string RecentFilesKey = "RecentFiles";
	internal const int RecentMenuLength = 50;
	internal const string FilesName = "OpenFile_№";
	
	public void EnsureAppName() {
		if (string.IsNullOrEmpty(RegAppName)) RegAppName = "";
	}
	
	public RecentMenu(string MenuName, string RegAppName, RecentOpenFile OpenProc) : 
			base(MenuName) {
		EnsureAppName();
		this.RegAppName = RegAppName;
		RecentFiles = new StringCollection();
		this.OpenProc = OpenProc;
		RegistryKey RecentKey = Registry.CurrentUser.OpenSubKey("Software\\" + RegAppName + 
				"\\" + RecentFilesKey, true);
		if (RecentKey != null) {
			string[] ValueNames = RecentKey.GetValueNames();
			// порядок имён реестр не хранит: по номеру, в котором их записал Save
			Array.Sort(ValueNames, (x, y) => PABCSystem.PABCSystem.StrToInt(x.Substring(FilesName.Length)) - PABCSystem.PABCSystem.StrToInt(y.Substring(FilesName.Length)));
			// Walks down because AddFile inserts at the front: stored 0=A, 1=B, 2=C are added as
			// C, B, A, giving the list A, B, C.
			for (int i = (ValueNames.Length - 1), _for_end__ = 0; i >= _for_end__; i--) {
				string OneRecent = ((string)(RecentKey.GetValue(ValueNames[i])));
				AddFile(OneRecent);
			}
			RecentKey.Close();
		}
	}
	
	public void Save() {
		// Dropping the key clears values left by an earlier, longer list; false suppresses the
		// error when the key is absent.
		Registry.CurrentUser.DeleteSubKey("Software\\" + RegAppName + "\\" + RecentFilesKey
				, false);
		RegistryKey RecentKey = Registry.CurrentUser.CreateSubKey("Software\\" + RegAppName + 
				"\\" + RecentFilesKey);
		for (int i = 0, _for_end__ = (RecentFiles.Count - 1); i <= _for_end__; i++)
			RecentKey.SetValue(FilesName + PABCSystem.PABCSystem.IntToStr(i), RecentFiles[i]);
		RecentKey.Close();
	}
	
			internal void Click(object sender, EventArgs args) {
				OpenProc((string)(sender as ToolStripItem).Tag);
			}
	
			public void AddFile(string fname) {
				if (!RecentFiles.Contains(fname)) {
					ToolStripMenuItem TSM;
					
					// Paths longer than RecentMenuLength are shown as "..." plus their tail; Tag
					// keeps the full path for Click.
					if (PABCSystem.PABCSystem.Length(fname) <= RecentMenuLength) TSM = new ToolStripMenuItem(fname
							, null, Click); else TSM = new ToolStripMenuItem("..." + PABCSystem.PABCSystem.Copy(fname, 
							(PABCSystem.PABCSystem.Length(fname) - RecentMenuLength), PABCSystem.PABCSystem.Length(fname
							)), null, Click);
					TSM.Tag = fname;
					this.DropDownItems.Insert(0, TSM);
					RecentFiles.Insert(0, fname);
				} else {
					// Finds the existing item by the file's index in RecentFiles and inserts it at
					// the top; this relies on both lists sharing one order.
					this.DropDownItems.Insert(0, this.DropDownItems[RecentFiles.IndexOf(fname)]);
					RecentFiles.Remove(fname);
					RecentFiles.Insert(0, fname);
				}
			}
}

}
