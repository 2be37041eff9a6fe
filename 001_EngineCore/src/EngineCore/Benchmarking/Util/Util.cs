using System;
using System.Reflection;
using System.Text;

namespace Geometry
{
    public sealed class PropertyDumper
    {
        public static string DumpProperties(object a, string name)
        {
            StringBuilder sb = new StringBuilder();
            Type t = a.GetType();
            foreach (PropertyInfo pi in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                object pd;
                try
                {
                    pd = pi.GetValue(a, null);
                }
                catch (Exception e)
                {
                    pd = "(error)" + e.Message;
                }
                string pvs = name + pi.Name + "=";
                if (pd != null)
                    pvs += pd.ToString();
                else pvs += "(null)";
                sb.Append(pvs);
            }
            return sb.ToString();
        }

        public static string DumpPropertiesAsHtml(object a)
        {
            return DumpProperties(a, "\n<BR>");
        }

        public static void LogProperties(object a, string name) { Logger.Write(DumpProperties(a, name)); }
    }
}
