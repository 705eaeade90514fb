using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

namespace DatabaseManager
{

    /// <summary>
    /// Reflection and collection helpers used to map query rows onto objects and objects back onto
    /// table columns.
    /// </summary>
    public static class ObjectExtensions
    {
        public static IEnumerable<T> GetIndividualDelegates<T>(this T multiDelegate) where T : class
        {
            if (multiDelegate == null) yield break;
            // The double cast through object is needed because T is only constrained to class; a
            // non-delegate T throws InvalidCastException here.
            Delegate d = (Delegate)(System.Object)multiDelegate;
            foreach (Delegate del in d.GetInvocationList())
            {
                yield return (T)(System.Object)del;
            }
        }

        public delegate void ToValueObjectRouteFunc(Object obj, KeyValuePair<String, Object> item, PropertyInfo proInfo, out bool next);
        /// <summary>
        /// Hooks run in order before the default conversion in ToValueObject; a hook that sets next
        /// to false skips the default conversion for that key and stops the remaining hooks.
        /// </summary>
        public static List<ToValueObjectRouteFunc> ToValueObjectRoute = new List<ToValueObjectRouteFunc>();     // 在指定型態上的特別處理         

        /// <summary>
        /// 根據 Dictionary<String,Object>  產生對應的指定物件, 但 "只" 對物件有宣告的變數做動作
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static T ToValueObject<T>(this IDictionary<String, Object> source) where T : class, new()
        {
            T res = new T();
            Type TheType = res.GetType();
            foreach (KeyValuePair<String, Object> item in source)
            {
                // Keys match property names case-insensitively, so a column "USER_ID" fills a
                // property "User_Id"; keys with no matching public instance property are ignored.
                PropertyInfo PropInfo = TheType.GetProperty(item.Key, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                if (PropInfo != null)
                {
                    Type valueType = PropInfo.PropertyType;
                    // A null value is assigned as is, so a non-nullable value-type property throws
                    // here instead of getting a default.
                    if (item.Value == null) PropInfo.SetValue(res, null, null);
                    else
                    {
                        if (ToValueObjectRoute != null)                 // 特別處理
                        {
                            bool next = true;
                            foreach (ToValueObjectRouteFunc route in ToValueObjectRoute)
                            {
                                // Reset before each hook so a hook that leaves the out value at
                                // true lets the next hook run.
                                next = true;
                                route(res, item, PropInfo, out next);
                                if (!next) break;
                            }
                            // Skips the Convert.ChangeType below for this key only; the outer loop
                            // goes on with the remaining keys.
                            if (!next) continue;
                        }
                        // Convert.ChangeType cannot target Nullable<T>, so an int? property
                        // converts to int first.
                        if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(Nullable<>))
                        {
                            valueType = Nullable.GetUnderlyingType(valueType);
                        }
                        // Throws InvalidCastException or FormatException when the value cannot
                        // convert, for example a non-numeric string into an int property.
                        PropInfo.SetValue(res, Convert.ChangeType(item.Value, valueType), null);
                    }
                }
            }
            return res;
        }

        /// <summary>
        ///  Convert Database  Select  to  Value Objects List
        /// 
        ///  把一個 Dictionary<String,Object>  List 用來  DataBinding 的 ValueObjects
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static List<T> ToValueObjectList<T>(this IList<Dictionary<String, Object>> source) where T : class, new()
        {
            List<T> res = new List<T>();
            // Each dictionary becomes a new T, so the result keeps the row order and count of the
            // source.
            foreach (Dictionary<String, Object> item in source)
            {
                res.Add(item.ToValueObject<T>());
            }
            return res;
        }


        /// <summary>
        ///  把一個 IEnumerable<T>   List 用來  HashSet< T >
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source , IEqualityComparer<T> comparer = null)
        {
            // With a null comparer the HashSet uses the default equality comparer; duplicates in
            // source collapse.
            return new HashSet<T>(source, comparer);
        }

        /// <summary>
        ///  Converts the specified object Intro A IDictionary
        ///  Usage:   var obj = new { one = "un", two = "deux" };
        ///           var asDictionary = obj.AsDictionary();
        /// See
        /// http://extensionmethod.net/Details.aspx?Id=76
        /// </summary>
        public static IDictionary<string, object> AsDictionary(this object source, BindingFlags bindingAttr = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)
        {
            // DeclaredOnly by default, so inherited properties are left out; an indexed property
            // would throw when read with null index arguments.
            return source.GetType().GetProperties(bindingAttr)
                .ToDictionary(propInfo => propInfo.Name, propInfo => propInfo.GetValue(source, null));
        }

        /// <summary>
        /// 將一整個任務List , 按每 nSize 個 , 分割成一個一個List   ,   L.SplitList(30)  每 30個做分割
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="locations"></param>
        /// <param name="nSize"></param>
        /// <returns></returns>
        public static IEnumerable<List<T>> SplitList<T>(this List<T> locations, int nSize = 30)
        {
            // With 65 items and nSize 30 this yields ranges of 30, 30 and 5; an empty list yields
            // nothing, and nSize of 0 or less never advances the loop.
            for (int i = 0; i < locations.Count; i += nSize)
            {
                yield return locations.GetRange(i, Math.Min(nSize, locations.Count - i));
            }
        }


        /// <summary>
        ///  在符合條件的  物件 , 後面 , 追加一個物件 
        /// </summary>
        /// <example>
        ///    List<int> L1 = new List<int>();
        //     for (int i = 0; i < 9; i++) L1.Add(i + 10);
        // 
        //     L1.AddAfterEach((item) => { return (item % 2 == 0); }  , 888);
        // </example>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="condition"></param>
        /// <param name="objectToAdd"></param>
        public static void AddAfterEach<T>(this List<T> list, Func<T, bool> condition, T objectToAdd)
        {
            // Matches are processed from the highest index down so earlier insertions do not shift
            // indexes still to be handled; the query is lazy, but ordering buffers it before the
            // list changes.
            var matches = list.Select((o, i) => new { Value = o, Index = i }).Where(p => condition(p.Value)).OrderByDescending(p => p.Index);
            foreach (var p in matches)
            {
                // Insert at Count would also append; this branch only spells out the last-item
                // case.
                if (p.Index + 1 == list.Count)
                {
                    list.Add(objectToAdd);
                }
                else
                {
                    list.Insert(p.Index + 1, objectToAdd);
                }
            }
        }


        /// <summary>
        /// Gets if the object has the specified property.
        /// </summary>
        /// <param name="obj">Object extended.</param>
        /// <param name="propertyName">Property name to get if exists in the object.</param>
        /// <returns>True if the property exists, false otherwise.</returns>

        public static bool HasProperty(this object obj, String propertyName)
        {
            // Case-sensitive public lookup, unlike SetPropertyValue; throws
            // AmbiguousMatchException when overloads share the name.
            return obj.GetType().GetProperty(propertyName) != null;
        }


        /// <summary>
        /// Gets the names for all properties in the object.
        /// </summary>
        /// <param name="obj">Current object to get Properties names.</param>
        /// <returns>HashSet with the names of the properties in the object.</returns>
        public static HashSet<String> GetPropertiesName(this object obj)
        {
            // TypeDescriptor includes custom type descriptors, so the names can differ from plain
            // reflection on the runtime type.
            IEnumerable<PropertyDescriptor> propList = TypeDescriptor.GetProperties(obj).Cast<PropertyDescriptor>().Select(prop => prop);
            HashSet<String> propertiesNames = new HashSet<String>();
            foreach (PropertyDescriptor prop in propList)
            {
                propertiesNames.Add(prop.Name);
            }

            return propertiesNames;
        }


        /// <summary>
        /// Gets the value for a specified property in the given object.
        /// </summary>
        /// <param name="obj">Object from where we should get the value.</param>
        /// <param name="propname">Name of the property we want to get the value.</param>
        /// <returns>An object with the property value.</returns>
        public static object GetPropertyValue(this object obj, String propname)
        {
            // Throws NullReferenceException when the property does not exist; callers check names
            // first, as Insert does.
            return obj.GetType().GetProperty(propname).GetValue(obj, null);
        }


        /// <summary>
        /// Influences the value of a specified property in the given object.
        /// </summary>
        /// <param name="obj">Object from where we influence the value.</param>
        /// <param name="propname">Name of the property we want to influence the value.</param>
        /// <param name="value">The new value for it.</param>
        public static void SetPropertyValue(this object obj, String propname, object value)
        {
            // Case-insensitive and silent when the property is missing, unlike GetPropertyValue.
            PropertyInfo propInfo = obj.GetType().GetProperty(propname, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
            if (propInfo != null)
            {
                Type valueType = propInfo.PropertyType;
                // A null value passed to Convert.ChangeType gives null for reference types and
                // throws for value types.
                propInfo.SetValue(obj, Convert.ChangeType(value, Nullable.GetUnderlyingType(valueType) ?? valueType), null);
            }
        }



        /// <summary>
        /// Checks if the given extended object has the same value as the second object for all of its properties.
        /// </summary>
        /// <typeparam name="T">Type of the object being checked.</typeparam>
        /// <param name="self">Extended object to check the properties.</param>
        /// <param name="to">Object to check with for its properties.</param>
        /// <param name="ignore">Properties which must be ignored in the comparisson of objects.</param>
        /// <returns>True if every property is equal. False if some property is different.</returns>
        public static bool PublicInstancePropertiesEqual<T>(T self, T to, out HashSet<String> diffProptiesName , params string[] ignore) where T : class
        {
            diffProptiesName = new HashSet<String>();
            // When either object is null no property is compared and the result is true with an
            // empty set.
            if (self != null && to != null)
            {
                Type type = typeof(T);
                List<string> ignoreList = new List<string>(ignore);
                foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!ignoreList.Contains(pi.Name))
                    {
                        var selfValue = type.GetProperty(pi.Name).GetValue(self, null);
                        var toValue = type.GetProperty(pi.Name).GetValue(to, null);
                        // Reference inequality first; boxed value types always differ by
                        // reference, so Equals decides for them.
                        if (selfValue != toValue)
                        {
                            // A null self against a non-null other counts as different.
                            if (selfValue == null || (!selfValue.Equals(toValue)))
                            {
                                diffProptiesName.Add(pi.Name);
                            }
                        }
                    }
                }
            }

            return diffProptiesName.Count == 0;
        }
    }

}
