/*
 * Writes three HTML scripts embedded in the assembly into a script folder next to the executable,
 * and registers each as a browser context-menu entry; it can also remove those entries. The
 * constructor fixes the executable path and the script folder. It also builds a table that pairs
 * each script file with its menu text from Setting and a menu context. Install walks that table
 * twice, first writing every file and then adding every menu, so each menu points at a file that
 * is already on disk. Uninstall is static and rebuilds the menu names from Setting alone, so it
 * needs no instance.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Windows.Forms;

using Mordsith.Util;

namespace YourFileHost2 {
    public class ScriptInstaller {

        public static readonly string ScriptDirectoryName = "script";

        public readonly string ApplicationPath;
        public readonly string ApplicationDirectory;
        public readonly string ScriptDirectory;

        private readonly Assembly _asm;
        private readonly string _base_name;

        private readonly ScriptEntry[] _script_entries;

        public ScriptInstaller(string executable_path) 
        {
            this._asm               = Assembly.GetExecutingAssembly();
            // Resource names are the assembly name, then "script.", then the file name; for
            // all.htm, Install asks for "<AssemblyName>.script.all.htm".
            this._base_name         = _asm.GetName().Name + ".script.";
            this.ApplicationPath    = executable_path;
            this.ApplicationDirectory 
                                    = Path.GetDirectoryName(this.ApplicationPath);
            this.ScriptDirectory    = Path.Combine(this.ApplicationDirectory, ScriptDirectoryName);

            this._script_entries    = 
                    new ScriptEntry[] {
                        new ScriptEntry(Path.Combine(this.ScriptDirectory, "all.htm"),
                                        Setting.Instance.GetString("MSIEContextMenu_DownloadAll"),
                                        MenuContexts.Page),
                        new ScriptEntry(Path.Combine(this.ScriptDirectory, "link.htm"),
                                        Setting.Instance.GetString("MSIEContextMenu_DownloadLink"),
                                        MenuContexts.Link),
                        new ScriptEntry(Path.Combine(this.ScriptDirectory, "select.htm"),
                                        Setting.Instance.GetString("MSIEContextMenu_DownloadSelect"),
                                        MenuContexts.Selection)
                    };
        }

        /// <summary>
        /// Only the first entry (all.htm) is checked: installing is needed when its script file is
        /// missing or its menu text is not registered.
        /// </summary>
        public bool ShouldInstall 
        {
            get {
                    return !File.Exists(_script_entries[0].ScriptPath)
                        || !MSIEContextMenu.MenuExists(_script_entries[0].MenuText);
                }
        }

        public void Install() 
        {
            if (!Directory.Exists(ScriptDirectory))
                Directory.CreateDirectory(ScriptDirectory);

            foreach (ScriptEntry item in _script_entries)
            {
                // Each resource is read and written as shift-jis. The placeholder
                // {{yfh_downloader_path}} is replaced with the executable path, with every
                // backslash doubled, e.g. C:\app\a.exe becomes C:\\app\\a.exe.
                using (Stream strm = _asm.GetManifestResourceStream(_base_name + item.ScriptName)) {
                    using (StreamReader sr = new StreamReader(strm, Encoding.GetEncoding("shift-jis"))) {
                        // The append flag is false, so an existing script is overwritten and a
                        // reinstall refreshes its contents.
                        using (StreamWriter sw = new StreamWriter(item.ScriptPath, false, Encoding.GetEncoding("shift-jis"), 4096)) {
                            sw.Write(sr.ReadToEnd().Replace("{{yfh_downloader_path}}", this.ApplicationPath.Replace("\\", "\\\\")));
                        }
                    }
                }
            }

            // Menus are added only after all script files are written, and the menu object is
            // disposed when the loop ends.
            using (MSIEContextMenu menu = new MSIEContextMenu()) {
                foreach (ScriptEntry item in _script_entries)
                    menu.AddMenu(item.MenuText, item.ScriptPath, item.Context);
            }
        }

        public static void Uninstall() 
        {
            // These names come from the same three Setting keys the constructor uses, so removal
            // matches what Install added as long as those settings have not changed since.
            string[] menu_names = {Setting.Instance.GetString("MSIEContextMenu_DownloadAll"),
                                   Setting.Instance.GetString("MSIEContextMenu_DownloadLink"),
                                   Setting.Instance.GetString("MSIEContextMenu_DownloadSelect")};

            using (MSIEContextMenu menu = new MSIEContextMenu()) {
                foreach (string item in menu_names) 
                    menu.RemoveMenu(item);
            }
        }

        public static void ShowMessageSuccessInstall() 
        {
            MessageBox.Show("インターネットエクスプローラーにメニューを追加しました。", 
                            "インストール成功");
        }

        public static void ShowMessageSuccessUninstall() 
        {
            MessageBox.Show("インターネットエクスプローラーからメニューを削除しました。", 
                            "アンインストール成功");
        }


        /// <summary>
        /// Pairs a script's full path with its menu text and context; ScriptName is the file-name
        /// part of that path and is used to build the resource name.
        /// </summary>
        private sealed class ScriptEntry 
        {
            public readonly string MenuText;
            public readonly string ScriptName;
            public readonly string ScriptPath;
            public readonly MenuContexts Context;

            public ScriptEntry(string script_path, string menu_text, MenuContexts context) 
            {
                this.ScriptName = Path.GetFileName(script_path);
                this.ScriptPath = script_path;
                this.MenuText   = menu_text;
                this.Context    = context;
            }
        }
    }

}
