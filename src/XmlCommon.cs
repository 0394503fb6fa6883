/*
 * Persists string arrays as XML in Content\Cfg beside the executing assembly, laid out as
 * Info/name/item with one child per value named T0, T1 and so on. Info.xml is the default file,
 * and the ByFileName variants take another file name in the same folder. Saving rewrites the file
 * with the name section moved to the end, and loading fills the caller's array by index. Both
 * methods swallow every exception, so a failure leaves the file or the caller's array as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace  Belvotra.IxveLin.Update
{
    public class XmlCommon
    {
        public static string IxveLinDir
        {
            get
            {
                System.Reflection.Assembly asmbly = System.Reflection.Assembly.GetExecutingAssembly();
                FileInfo destDir = new FileInfo(asmbly.Location);
                return destDir.Directory.FullName;
            }
        }
        public static string CfgDir
        {
            get
            {
                string dest = IxveLinDir + @"\Content\Cfg";
                // The folder is created on each access if it is missing, so callers never need to
                // create it first.
                if (!Directory.Exists(dest)) Directory.CreateDirectory(dest);
                return dest;
            }
        }

        public static void SaveManyWithoutUsercode(string name, string item ,params string[] values)
        {
            SaveManyWithoutUsercodeByFileName(name, item, "Info.xml", values);
        }
        public static void SaveManyWithoutUsercodeByFileName(string name, string item, string fileName, params string[] values)
        {
            try
            {
                XElement xboard = new XElement("Info");
                XElement xboardName = new XElement(name);
                XElement xboardItem = new XElement(item);

                string fn = string.Format(@"{0}\{1}", CfgDir, fileName);
                string str = "T";

                if (File.Exists(fn))
                {
                    xboard = XElement.Load(fn);
                    if (xboard.Elements(name).Count() > 0)
                    {
                        // All existing name sections are merged into one and removed; they are
                        // added back at the end of Info when saving finishes.
                        xboardName.Add(xboard.Elements(name).Elements());
                        xboard.Elements(name).Remove();

                        if (xboardName.Elements(item).Count() > 0)
                        {
                            xboardItem.Add(xboardName.Elements(item).Elements());
                            xboardName.Elements(item).Remove();

                            // Only T0 to T(n-1) are cleared, so entries with higher indexes from
                            // an earlier, longer save remain: saving two values over T0, T1, T2
                            // leaves T2 followed by the new T0 and T1.
                            for (int i = 0; i < values.Length; i++)
                            {
                                str = string.Format("T{0}", i);
                                if (xboardItem.Elements(str).Count() > 0) xboardItem.Elements(str).Remove();
                            }
                        }
                    }
                }
                for (int i = 0; i < values.Length; i++)
                {
                    str = string.Format("T{0}", i);
                    xboardItem.Add(new XElement(str, values[i]));
                }

                xboardName.Add(xboardItem);
                xboard.Add(xboardName);
                xboard.Save(string.Format(@"{0}\{1}", CfgDir, fileName));
            }
            catch
            {
            }
        }

        public static void LoadManyWithoutUsercode(string name, string item, ref string[] values)
        {
            LoadManyWithoutUsercodeByFileName(name, item, "Info.xml", ref values);
        }
        public static void LoadManyWithoutUsercodeByFileName(string name, string item, string fileName, ref string[] values)
        {
            try
            {
                string fn = string.Format(@"{0}\{1}", CfgDir, fileName);
                string str = "T";

                if (!File.Exists(fn)) return;

                XElement xboard = XElement.Load(fn);
                if (xboard.Elements(name).Count() < 1) return;

                XElement xboardName = xboard.Element(name);
                if (xboardName.Elements(item).Count() < 1) return;

                XElement xboardItem = xboardName.Element(item);

                // The array length is the number of child elements, whatever their names.
                int count = xboardItem.Elements().Count();
                string[] strs = new string[count];

                for(int i=0;i<count;i++)
                {
                    try
                    {
                        str = string.Format("T{0}", i);
                        strs[i] = xboardItem.Element(str).Value;
                    }
                    catch
                    {
                        // A missing Ti falls back to the caller's value at the same index, or
                        // stays null if the caller's array is shorter.
                        try
                        {
                            strs[i] = values[i];
                        }
                        catch
                        {
                        }
                    }
                }
                // The caller's reference is replaced only here; every early return leaves it
                // untouched.
                values = strs;
            }
            catch
            {
            }
        }

    }
}
