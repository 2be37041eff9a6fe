/*
 * Formats the values of an object's public instance properties as name=value text, for logging or
 * for HTML display.
 */
using System;
using System.Reflection;
using System.Text;

namespace Geometry
{
    public sealed class PropertyDumper
    {
        /// <summary>
        /// Writes each property as prefix, name, "=", value with no other separator. A getter that
        /// throws, including an indexed property read without indices, gives "(error)" plus the
        /// message, and a null value gives "(null)". A null instance throws at GetType.
        /// </summary>
        public static string DumpProperties(object instance, string prefix)
        {
            StringBuilder sb = new StringBuilder();
            Type t = instance.GetType();
            foreach (PropertyInfo pi in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                object value;
                try
                {
                    value = pi.GetValue(instance, null);
                }
                catch (Exception e)
                {
                    value = "(error)" + e.Message;
                }
                string line = prefix + pi.Name + "=";
                if (value != null)
                    line += value.ToString();
                else line += "(null)";
                sb.Append(line);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The prefix starts each property on its own HTML line.
        /// </summary>
        public static string DumpPropertiesAsHtml(object instance)
        {
            return DumpProperties(instance, "\n<BR>");
        }

        public static void LogProperties(object instance, string prefix) { Logger.Write(DumpProperties(instance, prefix)); }
    }
}
