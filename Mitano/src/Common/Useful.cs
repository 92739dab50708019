using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Mitano.Common
{
    /// <summary>
    /// Small text and reflection helpers shared by the model and the controls.
    /// </summary>
    public static class Useful
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Joins the items' text with the separator, e.g. "a|b|c".
        /// </summary>
        public static string ListJoin<T>(string Separator, List<T> List)
        {
            if (List == null)
                return "";
            string[] parts = new string[List.Count];
            for (int i = 0; i < List.Count; i++)
                parts[i] = List[i] == null ? "" : List[i].ToString();
            return string.Join(Separator, parts);
        }

        /// <summary>
        /// Formats the two texts from the first character where they differ, so a long content
        /// shows only the part that changed.
        /// </summary>
        public static string StringDifferences(string String1, string String2, string Format)
        {
            String1 = String1 ?? "";
            String2 = String2 ?? "";
            int i = 0;
            while (i < String1.Length && i < String2.Length && String1[i] == String2[i])
                i++;
            return string.Format(Format, String1.Substring(i), String2.Substring(i));
        }

        /// <summary>
        /// A short date text. Relative gives "Today 10:15", "Yesterday 10:15" or the date; MinValue
        /// and MaxValue give their own texts.
        /// </summary>
        public static string DateToShortString(DateTime Date, ShortDateFormat Format, string MinValueText, string MaxValueText)
        {
            if (Date == DateTime.MinValue)
                return MinValueText;
            if (Date == DateTime.MaxValue)
                return MaxValueText;
            if (Format == ShortDateFormat.Relative)
            {
                if (Date.Date == DateTime.Today)
                    return "Today " + Date.ToShortTimeString();
                if (Date.Date == DateTime.Today.AddDays(-1))
                    return "Yesterday " + Date.ToShortTimeString();
            }
            return Date.ToShortDateString() + " " + Date.ToShortTimeString();
        }

        public static object GetField(Type Type, object Object, string Name)
        {
            return Type.GetField(Name, Members).GetValue(Object);
        }

        public static void SetField(Type Type, object Object, string Name, object Value)
        {
            Type.GetField(Name, Members).SetValue(Object, Value);
        }

        public static object GetProperty(Type Type, object Object, string Name)
        {
            return Type.GetProperty(Name, Members).GetValue(Object, null);
        }

        public static void SetProperty(Type Type, object Object, string Name, object Value)
        {
            Type.GetProperty(Name, Members).SetValue(Object, Value, null);
        }

        public static object CallMethod(Type Type, object Object, string Name, params object[] Args)
        {
            return Type.GetMethod(Name, Members).Invoke(Object, Args);
        }
    }
}
