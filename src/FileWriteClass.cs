/*
 * Appends text to files in GB2312 encoding. AddError routes to UpdateError.txt in the
 * application's startup folder. Write failures show a message box instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Belvotra.IxveLin.Update
{
    class FileWriteClass
    {
        public static void WriteFile(string path, string data)
        {
            try
            {
                // Append mode creates the file if it is missing and otherwise adds to its end.
                FileStream stream = new FileStream(path, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                StreamWriter s = new StreamWriter(stream, System.Text.Encoding.GetEncoding("gb2312"));
                s.Write(data);
                s.Close();
                stream.Close();
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("{0}\r\n{1}", e.Message, e.StackTrace));
            }
        }

        public static void AddError(string data)
        {
            WriteFile(System.Windows.Forms.Application.StartupPath + "\\UpdateError.txt", data);
        }
    }
}
