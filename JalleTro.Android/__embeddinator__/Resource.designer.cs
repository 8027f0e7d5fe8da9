namespace __embeddinator__ {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public class Resource {
        
        public Resource() {
        }
        
        private static int ReadFieldInt(global::System.IntPtr R, string fieldName) {
            global::System.IntPtr field = global::Android.Runtime.JNIEnv.GetStaticFieldID(R, fieldName, "I");
            return global::Android.Runtime.JNIEnv.GetStaticIntField(R, field);
        }
        
        private static int[] ReadFieldArray(global::System.IntPtr R, string fieldName) {
            global::System.IntPtr field = global::Android.Runtime.JNIEnv.GetStaticFieldID(R, fieldName, "[I");
            global::System.IntPtr arr_handle = global::Android.Runtime.JNIEnv.GetStaticObjectField(R, field);
            return global::Android.Runtime.JNIEnv.GetArray<int>(arr_handle);
        }
        
        public static void UpdateIdValues() {
            global::System.IntPtr R_class = global::Android.Runtime.JNIEnv.FindClass("jalletro_lib_android.R$string");
            global::JalleTro.Core.Android.Resource.String.library_name = ReadFieldInt(R_class, "library_name");
        }
    }
}
