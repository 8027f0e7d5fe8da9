using System;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
    /// <summary>
    /// Stands in for Android.Runtime.ResourceDesignerAttribute (Mono.Android): names the generated
    /// Resource class of an assembly, of the application or of a library.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }

    /// <summary>
    /// Stands in for Android.Runtime.ResourceIdManager (Mono.Android): once, it calls UpdateIdValues of
    /// the application's Resource class, which copies the final resource ids into the libraries'
    /// Resource classes. An app without its own Resource class has nothing to update.
    /// </summary>
    public static class ResourceIdManager
    {
        static bool idsUpdated;

        public static void UpdateIdValues()
        {
            if (idsUpdated)
                return;
            idsUpdated = true;

            var designer = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => new { Assembly = a, Attribute = a.GetCustomAttribute<ResourceDesignerAttribute>() })
                .FirstOrDefault(d => d.Attribute != null && d.Attribute.IsApplication);
            designer?.Assembly.GetType(designer.Attribute.FullName)
                ?.GetMethod("UpdateIdValues", BindingFlags.Public | BindingFlags.Static)
                ?.Invoke(null, null);
        }
    }
}
