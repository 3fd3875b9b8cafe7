using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using EnvDTE;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TemplateWizard;
using Microsoft.VisualStudio.Web.Silverlight;

namespace BingMapsPluginWizard
{
    /// <summary>
    /// This is the main Wizard class, which simply performs the UI-less custom wizard functionality
    /// </summary>
    public class Wizard : IWizard
    {
        /// <summary>
        /// Set in ProjectFinishedGenerating and read in RunFinished and
        /// LinkSilverlightProjectToWeb, so those run only after the client project exists.
        /// </summary>
        private EnvDTE.Project project;
        private DTE dte;

        /// <summary>
        /// Built in RunStarted from the DTE, so every service lookup here depends on RunStarted
        /// having run first.
        /// </summary>
        private ServiceProvider serviceProvider;
        /// <summary>
        /// May stay null if the solution lookup fails; the link call passes it on as is.
        /// </summary>
        private IVsHierarchy silverlightHierarchy;

        void IWizard.BeforeOpeningFile(ProjectItem projectItem)
        {
        }

        /// <summary>
        /// Runs after RunStarted and before RunFinished, which is why the hierarchy can be captured
        /// here and used later.
        /// </summary>
        void IWizard.ProjectFinishedGenerating(Project project)
        {
            this.project = project;

            //Grab the hierarchy object of the newly added silverlight project
            IVsSolution solution = Util.GetService<IVsSolution>(serviceProvider);
            solution.GetProjectOfUniqueName(this.project.UniqueName, out this.silverlightHierarchy);
        }

        void IWizard.ProjectItemFinishedGenerating(ProjectItem projectItem)
        {
        }

        void IWizard.RunFinished()
        {
            // Go through the projects in this solution and find eligible web projects
            IVsHierarchy projHier;

            // Only the first project whose hierarchy is a Silverlight consumer is linked; any
            // later ones are left alone.
            foreach (Project p in dte.Solution.Projects)
            {
                Util.GetService<IVsSolution>(serviceProvider).GetProjectOfUniqueName(p.UniqueName, out projHier);
                IVsSilverlightProjectConsumer webAppConsumer = projHier as IVsSilverlightProjectConsumer;

                if (webAppConsumer != null)
                {
                    // If we found an eligible web project, link it to the silverlight project
                    LinkSilverlightProjectToWeb(p, projHier);

                    // Returning here skips creating a web project, so an existing host is reused
                    // rather than duplicated.
                    return; // Done
                }
            }

            // If we did not find an eligible web project, we will create and add one for the
            // user to make things easier for them

            //Get the path of the new silverlight project
            string projPath = this.project.FileName;

            //Construct a destination path where the new web project will be created. 
            string webProjectName = Path.ChangeExtension(Path.GetFileName(projPath), ".Web");
            // Places the web project beside the client folder, one level above the project
            // directory. For example, C:\S\Map\Map.csproj gives C:\S\Map.Web.
            string webProjDir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(projPath)), webProjectName);

            // Since we have never created a web project, create one and link it to the silverlight project
            dte.Solution.AddFromTemplate(GetWebProjectTemplatePath(), webProjDir, webProjectName, false);

            // At this point the UniqueName of the web project will have been changed (final name), let us grab that
            Project webProject = Util.GetMatchingProject(serviceProvider, webProjDir, webProjectName);

            // Since we just added this project to the solution, it is assumed the user will want to start this up, so we set it as
            // a startup project
            dte.Solution.SolutionBuild.StartupProjects = webProject.UniqueName;

            // The lookup is repeated because the unique name is only final once the project has
            // been added.
            IVsHierarchy webHier;
            Util.GetService<IVsSolution>(serviceProvider).GetProjectOfUniqueName(webProject.UniqueName, out webHier);
            if (webHier != null)
            {
                LinkSilverlightProjectToWeb(webProject, webHier);
            }
        }

        /// <summary>
        /// Runs before any project is generated, so the web path worked out here goes into template
        /// substitution.
        /// </summary>
        void IWizard.RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams)
        {
            //Save the dte and service provider for use when the run is finished
            this.dte = automationObject as DTE;
            // Every Util.GetService call in this class goes through this provider.
            this.serviceProvider = new ServiceProvider(this.dte as Microsoft.VisualStudio.OLE.Interop.IServiceProvider);

            // Find the startup web project (The web project that would be linked with a Silverlight project), and either
            // find the relative path to it or generate a new one if we don't find one within the solution
            DetermineWebProjectPath(dte, replacementsDictionary);
        }

        /// <summary>
        /// Every template item is added; no file is filtered out.
        /// </summary>
        bool IWizard.ShouldAddProjectItem(string filePath)
        {
            return true;
        }

        /// <summary>
        /// Perform all logic necessary to establish a bond between a web project and a Silverlight Client project
        /// </summary>
        /// <param name="webProject"></param>
        /// <param name="webHier"></param>
        private void LinkSilverlightProjectToWeb(Project webProject, IVsHierarchy webHier)
        {
            IVsSilverlightProjectConsumer consumer = webHier as IVsSilverlightProjectConsumer;
            if (consumer != null)
            {
                // Writes the client package output into the host's ClientBin folder, which the
                // external start URL below also points at.
                consumer.LinkToSilverlightProject("ClientBin", true, false, silverlightHierarchy as IVsSilverlightProject /* may be null, also may already be set */);
            }

            // Update auxiliary information in the project file and view
            string xapFileName = project.Properties.Item("SilverlightProject.XapFilename").Value as string;
            string uri = webProject.Properties.Item("WebApplication.BrowseURL").Value as string;
            // The host is given as an IP address rather than a host name in the URL passed to the
            // map site.
            uri = uri.Replace("localhost", "127.0.0.1");
            // The value 3 goes with the StartExternalUrl set next, so debugging opens that address
            // instead of the host's own page.
            webProject.Properties.Item("WebApplication.DebugStartAction").Value = 3;
            webProject.Properties.Item("WebApplication.StartExternalUrl").Value = "http://www.bing.com/maps/?developer=1&pluginurl=" + uri + "/ClientBin/" + xapFileName;
            // Turns off automatic port assignment so the port inside the stored URL stays valid
            // between debug sessions.
            webProject.Properties.Item("WebApplication.AutoAssignPort").Value = false;
        }

        /// <summary>
        /// Return the path to the .vstemplate
        /// </summary>
        /// <returns></returns>
        private string GetWebProjectTemplatePath()
        {
            string cacheDir = Util.GetTemplateCacheRoot(false, this.serviceProvider);

            // The template is looked up only under the 1033 locale folder of the project template
            // cache. If the cache root comes back empty, this becomes a relative path.
            return Path.Combine(cacheDir, "CSharp\\Silverlight\\1033\\BingMapsPluginWebTemplate.zip\\BingMapsPluginWebTemplate.vstemplate");
        }

        /// <summary>
        /// Determine what the web project path, and set it 
        /// </summary>
        /// <param name="dte"></param>
        /// <param name="replacementsDictionary"></param>
        private void DetermineWebProjectPath(DTE dte, Dictionary<string, string> replacementsDictionary)
        {
            // Go through the projects in this solution and find those that might be eligible web projects
            string webProjPath = null;
            IVsHierarchy webHier;
            foreach (Project p in dte.Solution.Projects)
            {
                // Uses the same eligibility test as RunFinished, so the path put in the template
                // matches the project that is later linked.
                Util.GetService<IVsSolution>(serviceProvider).GetProjectOfUniqueName(p.UniqueName, out webHier);
                IVsSilverlightProjectConsumer webAppConsumer = webHier as IVsSilverlightProjectConsumer;
                if (webAppConsumer != null)
                {
                    webProjPath = (string)p.Properties.Item("FullPath").Value;
                    break;
                }
            }

            if (webProjPath == null)
            {
                // Construct a default project path based on the project creation 
                webProjPath = String.Format(CultureInfo.InvariantCulture, "../{0}.Web/", replacementsDictionary["$projectname$"]);
            }

            // Add throws if the key is already present, so this must run only once per dictionary.
            replacementsDictionary.Add("$linkedserverprojectpath$", webProjPath ?? string.Empty);
        }
    }
}
