using System;
using System.Collections.Generic;
using System.Reflection;

namespace Android.Runtime
{
    /// <summary>
    /// Stands in for Android.Runtime.JNIEnv (Mono.Android): the calls with which the embeddinator's
    /// Resource.UpdateIdValues reads the static fields of the Java R classes. The Java side of the
    /// stand-in is the library's generated resource table: the Java class "PACKAGE.R$TYPE" is the nested
    /// class TYPE of the library's Resource class, and a JNI reference is a handle to a managed object.
    /// </summary>
    public static class JNIEnv
    {
        /// <summary>
        /// The Java package of each library's R classes and the Resource class generated from the same
        /// resources.
        /// </summary>
        static readonly Dictionary<string, Type> ResourceClasses = new Dictionary<string, Type>
        {
            ["jalletro_lib_android"] = typeof(global::JalleTro.Core.Android.Resource),
        };

        static readonly Dictionary<string, Type> FieldTypes = new Dictionary<string, Type>
        {
            ["I"] = typeof(int),
            ["[I"] = typeof(int[]),
        };

        static readonly List<object> References = new List<object>();

        public static IntPtr FindClass(string classname)
        {
            var marker = classname.LastIndexOf(".R$", StringComparison.Ordinal);
            Type resourceClass = null;
            if (marker > 0 && ResourceClasses.TryGetValue(classname.Substring(0, marker), out var resource))
                resourceClass = resource.GetNestedType(classname.Substring(marker + 3), BindingFlags.Public | BindingFlags.IgnoreCase);

            return NewReference(resourceClass ?? throw new TypeLoadException($"Java class not found: {classname}"));
        }

        public static IntPtr GetStaticFieldID(IntPtr jclass, string name, string sig)
        {
            var field = ((Type)Dereference(jclass)).GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (field == null || !FieldTypes.TryGetValue(sig, out var fieldType) || field.FieldType != fieldType)
                throw new MissingFieldException($"Static field not found: {name} {sig}");

            return NewReference(field);
        }

        public static int GetStaticIntField(IntPtr jclass, IntPtr jfieldID)
        {
            return (int)((FieldInfo)Dereference(jfieldID)).GetValue(null);
        }

        public static IntPtr GetStaticObjectField(IntPtr jclass, IntPtr jfieldID)
        {
            return NewReference(((FieldInfo)Dereference(jfieldID)).GetValue(null));
        }

        /// <summary>
        /// As on Android, the managed array is a copy of the Java array.
        /// </summary>
        public static T[] GetArray<T>(IntPtr array_ptr)
        {
            return (T[])((T[])Dereference(array_ptr)).Clone();
        }

        static IntPtr NewReference(object value)
        {
            lock (References)
            {
                References.Add(value);
                return new IntPtr(References.Count);
            }
        }

        static object Dereference(IntPtr reference)
        {
            lock (References)
            {
                return References[reference.ToInt32() - 1];
            }
        }
    }
}
