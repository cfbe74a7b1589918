/*
 * Makes a deep copy of an object by serializing it to XML and reading it back, so the source is
 * left unchanged. It then walks the copy by reflection, setting blank strings and empty
 * collections to null and recursing into nested objects and collection items.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Lorvodor.Ecr.FiscalizationHR20.Helpers.Xml
{
    public static class UblCleaner
    {
        /// <summary>
        /// Recursively removes empty values from an object graph.
        /// </summary>
        public static T CloneAndClean<T>(T source)
        {
            if (source == null)
                return default(T);

            T clone;

            // Clone the original object and clean all nulls and empty strings
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // The round trip requires T to be a type that XmlSerializer can handle in both
            // directions.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                serializer.Serialize(memoryStream, source);
                memoryStream.Position = 0;
                clone = (T)serializer.Deserialize(memoryStream);
            }

            CleanObject(clone);

            return clone;
        }

        /// <summary>
        /// Recursively cleans an object by nullifying empty/default values.
        /// </summary>
        private static void CleanObject(object obj)
        {
            if (obj == null)
                return;

            Type type = obj.GetType();

            // A collection passed in directly only has its items cleaned. The collection itself is
            // never replaced, because there is no property to set.
            if (typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string))
            {
                foreach (var item in (IEnumerable)obj)
                {
                    CleanObject(item);
                }
                return;
            }

            // Value types and strings have no properties to clean. This also ends the recursion
            // for boxed structs such as DateTime and decimal.
            if (!type.IsClass || type == typeof(string))
                return;

            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (PropertyInfo property in properties)
            {
                // Read-only properties are skipped entirely. A get-only collection is therefore
                // neither nulled nor walked.
                if (!property.CanRead || !property.CanWrite)
                    continue;

                object value = property.GetValue(obj, null);
                if (value == null)
                    continue;

                if (property.PropertyType == typeof(string))
                {
                    if (string.IsNullOrWhiteSpace((string)value))
                        property.SetValue(obj, null, null);
                }
                else if (
                    typeof(IEnumerable).IsAssignableFrom(property.PropertyType) &&
                    property.PropertyType != typeof(string)
                )
                {
                    IEnumerable enumerable = value as IEnumerable;
                    // For example, a list with zero items is set to null, while a list with one
                    // item is kept and that item is cleaned. Blank strings inside a list stay in
                    // place.
                    bool isEmpty = true;

                    if (enumerable != null)
                    {
                        var enumerator = enumerable.GetEnumerator();
                        if (enumerator.MoveNext())
                        {
                            isEmpty = false;
                            do
                            {
                                CleanObject(enumerator.Current);
                            } while (enumerator.MoveNext());
                        }
                    }

                    if (isEmpty)
                        property.SetValue(obj, null, null);
                }
                else if (!property.PropertyType.IsPrimitive && !property.PropertyType.IsEnum)
                {
                    CleanObject(value);
                }
            }
        }
    }
}
