// Plays the IDE's part on the stand-in IDE from stubs/: creates a project from the plug-in's
// template in a solution and runs the wizard on it, then prints what came of it.
// Usage: Example.exe <solution folder> <new project name> [<project> | <project>=<browse url>]...
using System;
using System.Collections.Generic;
using System.IO;
using EnvDTE;
using Microsoft.VisualStudio.TemplateWizard;
using Microsoft.Win32;

static class Program
{
    const string RegistryRoot = @"Software\Microsoft\VisualStudio\10.0";

    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Example.exe <solution folder> <new project name> [<project> | <project>=<browse url>]...");
            // Too few arguments end the run with exit code 2 before anything is written to the
            // registry.
            return 2;
        }
        // The folder is made absolute because Project names each project by its file path with
        // this folder's prefix cut off, e.g. C:\Sln\Site\Site.csproj becomes Site\Site.csproj.
        string folder = Path.GetFullPath(args[0]), name = args[1];

        // An installed IDE has its template cache folder registered here.
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryRoot + @"\VSTemplate\Project"))
            key.SetValue("CacheFolder", Path.Combine(folder, "TemplateCache"));

        var dte = new DTE(folder, RegistryRoot);
        for (int i = 2; i < args.Length; i++)
        {
            string[] project = args[i].Split(new[] { '=' }, 2);
            string file = Path.Combine(folder, project[0], project[0] + ".csproj");
            // A browse URL makes a web project, otherwise a plain one; each constructor adds
            // itself to the solution, so the objects need not be kept.
            if (project.Length == 2)
                new WebProject(dte.Solution, file, project[1]);
            else
                new Project(dte.Solution, file);
        }

        IWizard wizard = new BingMapsPluginWizard.Wizard();
        var replacements = new Dictionary<string, string> { { "$projectname$", name } };
        // The calls follow the IDE's order: RunStarted, then the client project is created and
        // handed over, then RunFinished.
        wizard.RunStarted(dte, replacements, WizardRunKind.AsNewProject, new object[0]);
        var client = new ClientProject(dte.Solution, Path.Combine(folder, name, name + ".csproj"));
        wizard.ProjectFinishedGenerating(client);
        wizard.RunFinished();

        // The indexer throws if the wizard did not add this key.
        Console.WriteLine("$linkedserverprojectpath$ = " + replacements["$linkedserverprojectpath$"]);
        foreach (Project p in dte.Solution.Projects)
            Console.WriteLine("project: " + p.UniqueName);
        Console.WriteLine("startup project: " + (dte.Solution.SolutionBuild.StartupProjects ?? "(none)"));
        foreach (Project p in dte.Solution.Projects)
        {
            var web = p as WebProject;
            if (web == null)
                continue;
            Console.WriteLine("web project " + web.UniqueName + ":");
            // LinkedProject is typed as the Silverlight interface, so it is cast back to Project
            // for its name; it stays null until a link is made.
            var linked = web.LinkedProject as Project;
            Console.WriteLine("  linked client: " + (linked == null ? "(none)" : linked.UniqueName + " into " + web.LinkFolder));
            foreach (string property in new[] { "DebugStartAction", "StartExternalUrl", "AutoAssignPort" })
                Console.WriteLine("  " + property + " = " + web.Properties.Item("WebApplication." + property).Value);
        }
        if (dte.Solution.TemplatePath != null)
            Console.WriteLine("web project template: " + dte.Solution.TemplatePath);
        return 0;
    }
}
