using System;
using System.IO;

namespace SourceCodeTab
{
    /// <summary>
    /// This DllVersion class will get the version information 
    /// about Syncfusion windows and web controls according to the 
    /// Syncfusion controls attached to the ASPX page.
    /// </summary>
    public class DllVersion
    {
        /// <summary>
        /// Get the version information.
        /// </summary>
        /// <returns> Version of Assemblies</returns>
        public static string GetVersion()
        {
            // Only assemblies already loaded into this application domain are searched, so the
            // result depends on which assemblies this request has caused to be loaded.
            System.Reflection.Assembly[] allLoadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            System.Reflection.Assembly requiredAssembly = null;
            foreach (System.Reflection.Assembly assembly in allLoadedAssemblies)
            {
                foreach (System.Reflection.AssemblyName refAssemblyName in assembly.GetReferencedAssemblies())
                {
                    // The first loaded assembly that references "Syncfusion.Core" is found, and
                    // the referenced assembly's own file date is used.
                    if (refAssemblyName.Name == "Syncfusion.Core")
                    {
                        requiredAssembly = System.Reflection.Assembly.Load(refAssemblyName);
                        break;
                    }
                }
                if (requiredAssembly != null)
                    break;
            }

            if (requiredAssembly != null)
            {
                // Syncfusion Assemblies's file version,Last Build Date and Time.
                FileInfo fileinfo = new FileInfo(requiredAssembly.Location);
                // The date shown comes from the file's last write time on disk, so copying or
                // redeploying the file changes it.
                DateTime lastWriteTime = fileinfo.LastWriteTime;
                string lastBuildDate = lastWriteTime.ToShortDateString();
                string lastBuildTime = lastWriteTime.ToShortTimeString();                

                string version = "4.2.X.X";

                // The date and time are formatted with the server's current culture.
                return "Sample uses Syncfusion Assemblies Version " + version + " , " + "dated " + lastBuildDate + "  " + lastBuildTime;
            }
            else
                return "Sample uses Syncfusion Assemblies Version xxxx , dated yyy";
        }
    }
}
