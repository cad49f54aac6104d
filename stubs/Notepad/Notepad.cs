// Stand-in for notepad.exe, a host program the History window starts with a result file. It is
// built as notepad.exe beside the program, where Process.Start finds it, and only shows the
// file's text, read-only, in a window titled with the file name.
using System;
using System.IO;
using System.Windows.Forms;

namespace Notepad
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = File.ReadAllText(args[0]) };
            var form = new Form { Text = $"{Path.GetFileName(args[0])} - Notepad", Width = 800, Height = 600 };
            form.Controls.Add(text);
            Application.Run(form);
        }
    }
}
