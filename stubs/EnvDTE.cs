// Stand-in for the IDE (Visual Studio) and its automation model, EnvDTE, which the IDE hands in to
// the wizard and which is not to be had here. The stand-in IDE holds one solution in memory: a
// folder and its projects, each project being its own hierarchy. Only what the wizard and the
// example call is here.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Web.Silverlight;

namespace EnvDTE
{
    /// <summary>
    /// The IDE: its solution, and the services that it serves through its OLE service provider.
    /// </summary>
    public class DTE : Microsoft.VisualStudio.OLE.Interop.IServiceProvider, ILocalRegistry, ILocalRegistry2
    {
        private readonly string registryRoot;

        /// <param name="registryRoot">The IDE's key below HKLM, e.g. Software\Microsoft\VisualStudio\10.0</param>
        public DTE(string solutionFolder, string registryRoot)
        {
            Solution = new Solution(solutionFolder);
            this.registryRoot = registryRoot;
        }

        public Solution Solution { get; private set; }

        public object QueryService(Type serviceType)
        {
            if (serviceType == typeof(IVsSolution))
                return Solution;
            if (serviceType == typeof(ILocalRegistry))
                return this;
            return null;
        }

        public int GetLocalRegistryRoot(out string root)
        {
            root = registryRoot;
            return VSConstants.S_OK;
        }
    }

    public class Solution : IVsSolution
    {
        private readonly Random ports = new Random();

        public Solution(string folder)
        {
            Folder = folder;
            Projects = new List<Project>();
            SolutionBuild = new SolutionBuild();
        }

        public string Folder { get; private set; }
        public List<Project> Projects { get; private set; }
        public SolutionBuild SolutionBuild { get; private set; }

        /// <summary>The template that AddFromTemplate was last given, null before then.</summary>
        public string TemplatePath { get; private set; }

        /// <summary>
        /// Adds a web project from the template, as Destination\ProjectName.csproj, served on a
        /// port of localhost.
        /// </summary>
        public Project AddFromTemplate(string fileName, string destination, string projectName, bool exclusive)
        {
            TemplatePath = fileName;
            return new WebProject(this, Path.Combine(destination, projectName + ".csproj"), "http://localhost:" + ports.Next(1024, 65536));
        }

        public int GetProjectOfUniqueName(string uniqueName, out IVsHierarchy hierarchy)
        {
            hierarchy = Projects.Find(p => string.Equals(p.UniqueName, uniqueName, StringComparison.OrdinalIgnoreCase));
            return hierarchy == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        /// <summary>Every project is loaded here, so every flag and type gives them all.</summary>
        public int GetProjectEnum(uint flags, ref Guid projectType, out IEnumHierarchies projects)
        {
            projects = new ProjectEnum(Projects.GetEnumerator());
            return VSConstants.S_OK;
        }

        private class ProjectEnum : IEnumHierarchies
        {
            private readonly IEnumerator<Project> projects;

            public ProjectEnum(IEnumerator<Project> projects)
            {
                this.projects = projects;
            }

            public int Next(uint count, IVsHierarchy[] hierarchies, out uint fetched)
            {
                fetched = 0;
                while (fetched < count && projects.MoveNext())
                    hierarchies[fetched++] = projects.Current;
                return fetched == count ? VSConstants.S_OK : VSConstants.S_FALSE;
            }
        }
    }

    public class SolutionBuild
    {
        public object StartupProjects { get; set; }
    }

    /// <summary>A project that is neither a web nor a Silverlight client project.</summary>
    public class Project : IVsHierarchy, IVsProject
    {
        /// <summary>Opens the project file in the solution.</summary>
        public Project(Solution solution, string fileName)
        {
            FileName = fileName;
            string folder = solution.Folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            UniqueName = fileName.StartsWith(folder, StringComparison.OrdinalIgnoreCase) ? fileName.Substring(folder.Length) : fileName;
            Properties = new Properties();
            Properties.Add("FullPath", Path.GetDirectoryName(fileName) + Path.DirectorySeparatorChar);
            solution.Projects.Add(this);
        }

        public string FileName { get; private set; }
        public string UniqueName { get; private set; }
        public Properties Properties { get; private set; }

        public int GetProperty(uint itemId, int propId, out object value)
        {
            value = null;
            if (itemId == VSConstants.VSITEMID_ROOT && propId == (int)__VSHPROPID.VSHPROPID_ProjectDir)
                value = Path.GetDirectoryName(FileName);
            else if (itemId == VSConstants.VSITEMID_ROOT && propId == (int)__VSHPROPID.VSHPROPID_ExtObject)
                value = this;
            return value == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public int GetMkDocument(uint itemId, out string document)
        {
            document = itemId == VSConstants.VSITEMID_ROOT ? FileName : null;
            return document == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }
    }

    /// <summary>A web project, which can host a Silverlight client project.</summary>
    public class WebProject : Project, IVsSilverlightProjectConsumer
    {
        public WebProject(Solution solution, string fileName, string browseUrl) : base(solution, fileName)
        {
            Properties.Add("WebApplication.BrowseURL", browseUrl);
            Properties.Add("WebApplication.DebugStartAction", 0);
            Properties.Add("WebApplication.StartExternalUrl", string.Empty);
            Properties.Add("WebApplication.AutoAssignPort", true);
        }

        /// <summary>The client project linked to this one, null until one is.</summary>
        public IVsSilverlightProject LinkedProject { get; private set; }

        /// <summary>The folder of this project that the client's package goes into.</summary>
        public string LinkFolder { get; private set; }

        public void LinkToSilverlightProject(string folder, bool enableSilverlightDebugging, bool useConfigurationFolders, IVsSilverlightProject project)
        {
            LinkFolder = folder;
            LinkedProject = project;
        }
    }

    /// <summary>A Silverlight client project, whose package is its name with .xap.</summary>
    public class ClientProject : Project, IVsSilverlightProject
    {
        public ClientProject(Solution solution, string fileName) : base(solution, fileName)
        {
            Properties.Add("SilverlightProject.XapFilename", Path.GetFileNameWithoutExtension(fileName) + ".xap");
        }
    }

    public class Properties
    {
        private readonly Dictionary<string, Property> properties = new Dictionary<string, Property>();

        /// <summary>Throws for a name that the project does not have, as the IDE does.</summary>
        public Property Item(object index)
        {
            Property property;
            if (!properties.TryGetValue((string)index, out property))
                throw new ArgumentException("The project has no property " + index);
            return property;
        }

        internal void Add(string name, object value)
        {
            properties.Add(name, new Property { Value = value });
        }
    }

    public class Property
    {
        public object Value { get; set; }
    }

    public class ProjectItem
    {
    }
}
