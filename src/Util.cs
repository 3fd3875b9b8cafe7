/*
 * Helpers that look up Visual Studio services and locate templates and projects through an
 * IServiceProvider. GetTemplateCacheRoot builds on GetRegistryRoot: it appends a template subkey
 * to the registry root and reads a cache folder from HKLM. It returns an empty string when the
 * root or key is absent or anything throws. GetMatchingProject walks every hierarchy in the
 * solution, compares project directories after both sides get a trailing backslash, and returns
 * the automation project object of the first match.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

using IServiceProvider = System.IServiceProvider;

namespace BingMapsPluginWizard
{
    static class Util
    {
        public static string GetRegistryRoot( IServiceProvider serviceProvider ) {
            string regRoot = null;

            // The service is requested under ILocalRegistry and cast to ILocalRegistry2, so the
            // result is null when the service is missing or lacks that interface.
            ILocalRegistry2 localReg = GetService<ILocalRegistry2, ILocalRegistry>(serviceProvider);
            if (localReg != null)
            {
                localReg.GetLocalRegistryRoot(out regRoot);
            }

            return regRoot;
        }

        /// <summary>
        /// The service is looked up by ServiceType but returned as InterfaceType. Any exception
        /// from the provider is swallowed and yields null, as does a failed cast.
        /// </summary>
        public static InterfaceType GetService<InterfaceType, ServiceType>(IServiceProvider serviceProvider) where InterfaceType : class where ServiceType : class
        {
            InterfaceType service = null;
            try
            {
                service = serviceProvider.GetService(typeof(ServiceType)) as InterfaceType;
            }
            catch
            {
                //This sometimes fails during setup
            }
            return service;
        }

        /// <summary>
        /// Same as the two-type overload, with the interface type also used as the lookup key.
        /// </summary>
        public static InterfaceType GetService<InterfaceType>(IServiceProvider serviceProvider) where InterfaceType : class
        {
            InterfaceType service = null;
            try
            {
                service = serviceProvider.GetService(typeof(InterfaceType)) as InterfaceType;
            }
            catch
            {
                //This sometimes fails during setup
            }
            return service;
        }

        internal static string GetTemplateCacheRoot(bool bItemTemplates, IServiceProvider serviceProvider)
        {
            try
            {
                string regRoot = GetRegistryRoot( serviceProvider );
                if (!string.IsNullOrEmpty(regRoot)) 
                {
                    string localKeyPath;
                    if (bItemTemplates)
                        localKeyPath = Path.Combine(regRoot, "VSTemplate\\Item");
                    else
                        localKeyPath = Path.Combine(regRoot, "VSTemplate\\Project");

                    // For example, root plus "VSTemplate\Project" is opened under HKLM. A missing
                    // key gives null and the method falls through to an empty string.
                    using (RegistryKey rkRoot = Registry.LocalMachine.OpenSubKey(localKeyPath))
                    {
                        if (rkRoot != null)
                        {
                            // A missing value casts to null. A non-string value throws
                            // InvalidCastException, which is caught and turns into an empty
                            // string.
                            return (string)rkRoot.GetValue("CacheFolder");
                        }
                    }
                }
            }
            catch
            {
                //This method should never fail. It is only for convenience.
            }

            return string.Empty;
        }

        /// <summary>
        /// Allows you to locate the project in the solution by either projectpath or projectname
        /// </summary>
        /// <param name="sp"></param>
        /// <param name="projectPath"></param>
        /// <param name="projectName"></param>
        /// <returns></returns>
        public static global::EnvDTE.Project GetMatchingProject(IServiceProvider sp, string projectPath, string projectName)
        {
            // Normalized so it matches project directories normalized the same way below.
            projectPath = EnsureTrailingBackSlash(projectPath);
            IVsSolution sln = Util.GetService<IVsSolution>(sp);
            Guid g = Guid.Empty;
            IEnumHierarchies enumHier;

            sln.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_ALLPROJECTS, ref g, out enumHier);
            if (enumHier != null)
            {
                uint count;
                IVsHierarchy[] hierarchies = new IVsHierarchy[1];

                // Fetches one hierarchy per call and stops when Next reports no more items.
                while (enumHier.Next(1, hierarchies, out count) == VSConstants.S_OK && count > 0)
                {
                    IVsHierarchy hierarchy = hierarchies[0];
                    object property;
                    hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectDir, out property);
                    string projDir = EnsureTrailingBackSlash((string)property);
                    // "C:\Sln\App.Web" and "c:\sln\app.web\" compare equal after normalization and
                    // the case-insensitive ordinal compare.
                    if (string.Compare(projDir, projectPath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        IVsProject project = hierarchy as IVsProject;
                        if (project != null)
                        {
                            string projFile;
                            project.GetMkDocument(VSConstants.VSITEMID_ROOT, out projFile);
                            // The first test passes only when the moniker already ends in a
                            // backslash, as with a directory-based project. Otherwise the file
                            // name without extension must equal projectName, e.g. "App.Web.csproj"
                            // gives "App.Web".
                            if (String.Compare(projFile, EnsureTrailingBackSlash(projFile), StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(projectName, Path.GetFileNameWithoutExtension(projFile), StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // ExtObject is the automation object. The cast gives null if it is
                                // not an EnvDTE.Project.
                                hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out property);
                                return property as EnvDTE.Project;
                            }
                        }
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Null passes through unchanged, and "C:\a" becomes "C:\a\".
        /// </summary>
        public static string EnsureTrailingBackSlash(string str)
        {
            if (str != null && !str.EndsWith(@"\", StringComparison.Ordinal))
            {
                str = str + @"\";
            }
            return str;
        }
    }
}
