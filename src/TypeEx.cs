using System;
using System.Reflection;

namespace FenlaVex
{
    public static class TypeEx
    {
        /// <summary>
        /// Reads a public static field by reflection (GetValue(null)). The value is taken only when
        /// it is not null and its runtime type is exactly T, with no conversion.
        /// </summary>
        public static bool GetField<T>(Type type, string fieldName, out T value)
        {
            var ret = false;
            value = default(T);
            if (null != type)
            {
                var f = type.GetField(fieldName);
                if (null != f)
                {
                    var v = f.GetValue(null);
                    if (null != v && v.GetType().Equals(typeof(T)))
                    {
                        value = (T)v;
                        ret = true;
                    }
                }
            }
            return ret;
        }
        public static string GetFieldString(Type type, string fieldName)
        {
            string v;
            // Returns null when the field is missing or is not a string.
            GetField(type, fieldName, out v);
            return v;
        }
        public static UInt32 GetFieldValue(Type type, string fieldName)
        {
            UInt32 v;
            if (!GetField(type, fieldName, out v))
            {
                // UInt32.MaxValue marks "not found or wrong type", so a field holding that value
                // can't be told apart.
                v = UInt32.MaxValue;
            }
            return v;
        }
    }
}
