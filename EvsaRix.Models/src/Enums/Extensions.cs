/*
 * Reflection helpers that read a text attribute from the enum member a value names, falling back
 * to the member name. The three public helpers differ only in which attribute type they look for.
 * The two attribute classes each hold one string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Cache;
using EvsaRix.Models.Enums;

namespace EvsaRix.Models.Enums
{
    public static class Extensions
    {
        public static string DescriptionAttribute<T>(this T source)
        {
            // Looks up the field named by the value, so DownloadIcons.Downloaded finds the
            // Downloaded field; a value with no named member, such as (DownloadIcons)7, gives
            // null, and the next line then throws.
            var fi = source.GetType().GetField(source.ToString());

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            // Only the first matching attribute is read; without one, the member name itself is
            // returned.
            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return source.ToString();
        }
        public static string ExtendedDescriptionAttribute<T>(this T source)
        {
            var fi = source.GetType().GetField(source.ToString());

            var attributes = (ExtendedDescriptionAttribute[])fi.GetCustomAttributes(
                typeof(ExtendedDescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return source.ToString();
        }
        public static string LabelAttribute<T>(this T source)
        {
            var fi = source.GetType().GetField(source.ToString());

            var attributes = (LabelAttribute[])fi.GetCustomAttributes(
                typeof(LabelAttribute), false);

            // A LabelAttribute built with its parameterless constructor has a null Description, so
            // null is returned rather than the name.
            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return source.ToString();
        }

        private static List<string> GetEnumList<T>()
        {
            // Prefixes each name with the type name, so DownloadIcons yields
            // "DownloadIcons.Downloaded", "DownloadIcons.NotDownloaded" and so on.
            var nameList = Enum.GetNames(typeof(T)).Select(s => typeof(T).Name + "." + s).ToList();

            return nameList;
        }

    }

    public class ExtendedDescriptionAttribute : Attribute
    {
        public static readonly ExtendedDescriptionAttribute Default;

        public ExtendedDescriptionAttribute() { }

        public ExtendedDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public class LabelAttribute : Attribute
    {
        public static readonly ExtendedDescriptionAttribute Default;

        public LabelAttribute() { }

        public LabelAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}
