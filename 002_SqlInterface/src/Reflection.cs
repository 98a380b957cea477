/*
 * Extension methods on any object that work through reflection over the public properties reported
 * by GetType().GetProperties(). ContainsAnyProperty tests property names against a dictionary of
 * lowercase names. The three copy methods transfer values between same-named properties of two
 * objects that may be of different types. A property is copied only when the source is readable
 * and the destination has a non-private, non-static setter and a type assignable from the source
 * type. CopyProperties and LinqCopyProperties apply the same filters as a loop and as a query, and
 * LinqCopyPropertiesIfAvailable also skips null source values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SqlInterface
{
    public static class Reflection
    {
        /// <summary>
        /// Returns true when no names are given, so an empty filter matches everything; otherwise
        /// it is true as soon as one lowercased property name is a key of the dictionary. The bool
        /// values in the dictionary are never read. Example: properties FilterId and Title with
        /// keys {"title"} gives true, while keys {"Title"} gives false unless the dictionary's
        /// comparer ignores case. With a non-empty dictionary, a null source throws at GetType().
        /// </summary>
        public static bool ContainsAnyProperty(this object source, IDictionary<string, bool> thePropertyNames, string ignoredPropertyName)
        {
            if (thePropertyNames == null || thePropertyNames.Count == 0)
            {
                return true;
            }

            bool bContainsProperty = false;

            PropertyInfo[] propertyInfos = source.GetType().GetProperties();
            foreach (PropertyInfo pi in propertyInfos)
            {
                string propertyName = pi.Name.ToLower();
                // The comparison is against the lowercased name with an exact Equals, so a
                // mixed-case ignoredPropertyName never matches and nothing is skipped.
                if ((ignoredPropertyName != null) && (ignoredPropertyName.Equals(propertyName))) continue;

                if (thePropertyNames.ContainsKey(propertyName))
                {
                    bContainsProperty = true;
                    break;
                }
            }

            return bContainsProperty;
        }

        /// <summary>
        /// Copies each qualifying value straight onto the destination, overwriting it even when the
        /// source value is null. Reference values are assigned, not cloned, so both objects then
        /// share the same instance.
        /// </summary>
        public static void CopyProperties(this object source, object destination)
        {
            // If any this null throw an exception
            if (source == null || destination == null)
                throw new Exception("Source or/and Destination Objects are null");
            // Getting the Types of the objects
            Type typeDest = destination.GetType();

            // Collect all the valid properties to map
            PropertyInfo[] propertyInfos = source.GetType().GetProperties();
            foreach(PropertyInfo srcProp in propertyInfos)
            {
                if (srcProp.CanRead == false) continue;

                PropertyInfo targetProperty = typeDest.GetProperty(srcProp.Name);
                if (targetProperty == null) continue;
                
                if (!targetProperty.CanWrite) continue;
                
                // Properties declared with a private setter, such as SendMsgEventArgs.MsgType, are
                // left untouched even though a private setter could be invoked through reflection.
                if (targetProperty.GetSetMethod(true) != null && targetProperty.GetSetMethod(true).IsPrivate) continue;
                
                if ((targetProperty.GetSetMethod(true).Attributes & MethodAttributes.Static) != 0) continue;
                
                // Assignability is reflection's rule, not C# conversion: a string source fits an
                // object target, but an int source is not copied into a long target.
                if (!targetProperty.PropertyType.IsAssignableFrom(srcProp.PropertyType)) continue;
                
                // Passed all tests, lets set the value
                targetProperty.SetValue(destination, srcProp.GetValue(source, null), null);
            }

        }



        /// <summary>
        /// Same filters and effect as CopyProperties, written as a query. It checks for a non-null
        /// setter instead of CanWrite, so a property without a setter is dropped before the
        /// setter's attributes are read.
        /// </summary>
        public static void LinqCopyProperties(this object source, object destination)
        {
            // If any this null throw an exception
            if (source == null || destination == null)
                throw new Exception("Source or/and Destination Objects are null");
            // Getting the Types of the objects
            Type typeDest = destination.GetType();

            // Collect all the valid properties to map
            var results = from srcProp in source.GetType().GetProperties()
                          let targetProperty = typeDest.GetProperty(srcProp.Name)
                          where srcProp.CanRead
                          && targetProperty != null
                          && (targetProperty.GetSetMethod(true) != null && !targetProperty.GetSetMethod(true).IsPrivate)
                          && (targetProperty.GetSetMethod(true).Attributes & MethodAttributes.Static) == 0
                          && targetProperty.PropertyType.IsAssignableFrom(srcProp.PropertyType)
                          select new { sourceProperty = srcProp, targetProperty = targetProperty };
            //map the properties
            foreach (var props in results)
            {
                props.targetProperty.SetValue(destination, props.sourceProperty.GetValue(source, null), null);
            }

        }

        public static void LinqCopyPropertiesIfAvailable(this object source, object destination)
        {
            // If any this null throw an exception
            if (source == null || destination == null)
                throw new Exception("Source or/and Destination Objects are null");
            // Getting the Types of the objects
            Type typeDest = destination.GetType();

            // Collect all the valid properties to map
            var results = from srcProp in source.GetType().GetProperties()
                          let targetProperty = typeDest.GetProperty(srcProp.Name)
                          where srcProp.CanRead
                          && targetProperty != null
                          && (targetProperty.GetSetMethod(true) != null && !targetProperty.GetSetMethod(true).IsPrivate)
                          && (targetProperty.GetSetMethod(true).Attributes & MethodAttributes.Static) == 0
                          && targetProperty.PropertyType.IsAssignableFrom(srcProp.PropertyType)
                          select new { sourceProperty = srcProp, targetProperty = targetProperty };
            //map the properties
            foreach (var props in results)
            {
                // A null value is skipped, so the destination keeps its current value. Only
                // reference types and empty nullables can be null here; a plain int 0 is still
                // copied.
                var value = props.sourceProperty.GetValue(source, null);
                if (value != null)
                    props.targetProperty.SetValue(destination, value, null);
            }

        }
    }
}
