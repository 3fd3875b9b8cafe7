// Stand-in for the IDE's (Visual Studio's) SDK interop API, which the IDE hands in to the wizard and
// which is not to be had here: only the types and members that the wizard and the stand-in IDE in
// EnvDTE.cs call.
using System;
using System.Collections.Generic;
using EnvDTE;

namespace Microsoft.VisualStudio
{
    public static class VSConstants
    {
        public const int S_OK = 0;
        public const uint VSITEMID_ROOT = 0xFFFFFFFE;
        internal const int S_FALSE = 1;
        internal const int E_FAIL = unchecked((int)0x80004005);
    }
}

namespace Microsoft.VisualStudio.OLE.Interop
{
    /// <summary>The IDE's own service provider, which the DTE is.</summary>
    public interface IServiceProvider
    {
        object QueryService(Type serviceType);
    }
}

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>A System.IServiceProvider that asks the IDE's own service provider.</summary>
    public class ServiceProvider : System.IServiceProvider
    {
        private readonly OLE.Interop.IServiceProvider provider;

        public ServiceProvider(OLE.Interop.IServiceProvider provider)
        {
            this.provider = provider;
        }

        public object GetService(Type serviceType)
        {
            return provider.QueryService(serviceType);
        }
    }
}

namespace Microsoft.VisualStudio.Shell.Interop
{
    public interface ILocalRegistry
    {
    }

    public interface ILocalRegistry2
    {
        int GetLocalRegistryRoot(out string root);
    }

    public interface IVsSolution
    {
        int GetProjectOfUniqueName(string uniqueName, out IVsHierarchy hierarchy);
        int GetProjectEnum(uint flags, ref Guid projectType, out IEnumHierarchies projects);
    }

    public interface IEnumHierarchies
    {
        int Next(uint count, IVsHierarchy[] hierarchies, out uint fetched);
    }

    public interface IVsHierarchy
    {
        int GetProperty(uint itemId, int propId, out object value);
    }

    public interface IVsProject
    {
        int GetMkDocument(uint itemId, out string document);
    }

    public enum __VSENUMPROJFLAGS
    {
        EPF_ALLPROJECTS = 1
    }

    public enum __VSHPROPID
    {
        VSHPROPID_ProjectDir = 1,
        VSHPROPID_ExtObject = 2
    }
}

namespace Microsoft.VisualStudio.TemplateWizard
{
    public enum WizardRunKind
    {
        AsNewProject
    }

    public interface IWizard
    {
        void BeforeOpeningFile(ProjectItem projectItem);
        void ProjectFinishedGenerating(Project project);
        void ProjectItemFinishedGenerating(ProjectItem projectItem);
        void RunFinished();
        void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams);
        bool ShouldAddProjectItem(string filePath);
    }
}

namespace Microsoft.VisualStudio.Web.Silverlight
{
    /// <summary>A Silverlight client project.</summary>
    public interface IVsSilverlightProject
    {
    }

    /// <summary>A web project that can host a Silverlight client project.</summary>
    public interface IVsSilverlightProjectConsumer
    {
        void LinkToSilverlightProject(string folder, bool enableSilverlightDebugging, bool useConfigurationFolders, IVsSilverlightProject project);
    }
}
