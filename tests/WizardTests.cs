using System;
using System.Collections.Generic;
using System.IO;
using EnvDTE;
using Microsoft.VisualStudio.TemplateWizard;
using Microsoft.Win32;
using Xunit;

public class WizardTests
{
    private static readonly string Folder = Path.Combine(Path.GetTempPath(), "Solution");
    /// <summary>
    /// The template's path below the cache folder; with a registered cache folder the tests expect
    /// it joined to that folder, and without one they expect it alone.
    /// </summary>
    private const string WebTemplate = "CSharp\\Silverlight\\1033\\BingMapsPluginWebTemplate.zip\\BingMapsPluginWebTemplate.vstemplate";

    // A registry root of the test's own, which holds no key unless the test writes one.
    private readonly string registryRoot = @"Software\BingMapsPluginWizardTests\" + Guid.NewGuid();
    private readonly DTE dte;
    private readonly IWizard wizard = new BingMapsPluginWizard.Wizard();

    public WizardTests()
    {
        dte = new DTE(Folder, registryRoot);
    }

    /// <summary>
    /// E.g. File("Map") gives Folder\Map\Map.csproj, whose UniqueName in the solution is
    /// Map\Map.csproj.
    /// </summary>
    private string File(string name)
    {
        return Path.Combine(Folder, name, name + ".csproj");
    }

    /// <summary>Creates the client project Map from the template, as the IDE does.</summary>
    private Dictionary<string, string> CreateMap()
    {
        var replacements = new Dictionary<string, string> { { "$projectname$", "Map" } };
        wizard.RunStarted(dte, replacements, WizardRunKind.AsNewProject, new object[0]);
        wizard.ProjectFinishedGenerating(new ClientProject(dte.Solution, File("Map")));
        wizard.RunFinished();
        return replacements;
    }

    private static void AssertLinkedToMap(WebProject web)
    {
        Assert.Equal("Map" + Path.DirectorySeparatorChar + "Map.csproj", ((Project)web.LinkedProject).UniqueName);
        Assert.Equal("ClientBin", web.LinkFolder);
        string browseUrl = ((string)web.Properties.Item("WebApplication.BrowseURL").Value).Replace("localhost", "127.0.0.1");
        Assert.Equal(3, web.Properties.Item("WebApplication.DebugStartAction").Value);
        Assert.Equal("http://www.bing.com/maps/?developer=1&pluginurl=" + browseUrl + "/ClientBin/Map.xap", web.Properties.Item("WebApplication.StartExternalUrl").Value);
        Assert.Equal(false, web.Properties.Item("WebApplication.AutoAssignPort").Value);
    }

    [Fact]
    public void TemplateParameterIsThePathOfTheWebProject()
    {
        new WebProject(dte.Solution, File("Site"), "http://localhost:5000");

        Assert.Equal(Path.Combine(Folder, "Site") + Path.DirectorySeparatorChar, CreateMap()["$linkedserverprojectpath$"]);
    }

    [Fact]
    public void LinksTheExistingWebProject()
    {
        var site = new WebProject(dte.Solution, File("Site"), "http://localhost:5000");

        CreateMap();

        AssertLinkedToMap(site);
        Assert.Equal("http://www.bing.com/maps/?developer=1&pluginurl=http://127.0.0.1:5000/ClientBin/Map.xap", site.Properties.Item("WebApplication.StartExternalUrl").Value);
        // Only Map and Site are in the solution, and AddFromTemplate was never called: an existing
        // web project is used as it is.
        Assert.Equal(2, dte.Solution.Projects.Count);
        Assert.Null(dte.Solution.TemplatePath);
    }

    [Fact]
    public void CreatesTheWebProjectFromTheCachedTemplateWhenThereIsNone()
    {
        string cache = Path.Combine(Folder, "TemplateCache");
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(registryRoot + @"\VSTemplate\Project"))
            key.SetValue("CacheFolder", cache);
        try
        {
            // With no web project, the test expects a relative path to a new Map.Web project
            // rather than a full folder path.
            Assert.Equal("../Map.Web/", CreateMap()["$linkedserverprojectpath$"]);
        }
        finally
        {
            // Deletes the tree above every test's root, not only this test's key.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\BingMapsPluginWizardTests");
        }

        Assert.Equal(Path.Combine(cache, WebTemplate), dte.Solution.TemplatePath);
        // The test expects Map at index 0 and the project made from the template after it.
        var web = (WebProject)dte.Solution.Projects[1];
        Assert.Equal(File("Map.Web"), web.FileName);
        Assert.Equal(web.UniqueName, dte.Solution.SolutionBuild.StartupProjects);
        AssertLinkedToMap(web);
    }

    [Fact]
    public void AddsEveryProjectItem()
    {
        Assert.True(wizard.ShouldAddProjectItem(Path.Combine(Folder, "Map", "MainPage.xaml")));
    }

    [Fact]
    public void OnlyTheFirstWebProjectIsUsedAndOtherProjectsArePassedOver()
    {
        new Project(dte.Solution, File("Tools"));
        var first = new WebProject(dte.Solution, File("Site"), "http://localhost:5000");
        var second = new WebProject(dte.Solution, File("Other"), "http://localhost:6000");

        Assert.Equal(first.Properties.Item("FullPath").Value, CreateMap()["$linkedserverprojectpath$"]);

        AssertLinkedToMap(first);
        Assert.Null(second.LinkedProject);
        // The second web project keeps its defaults, e.g. AutoAssignPort true, and the count of 4
        // shows that no project was added besides Map.
        Assert.Equal(true, second.Properties.Item("WebApplication.AutoAssignPort").Value);
        Assert.Equal(4, dte.Solution.Projects.Count);
    }

    [Fact]
    public void WithoutACachedTemplateFolderTheTemplatePathIsRelative()
    {
        CreateMap();

        // No CacheFolder value is under this test's fresh root, so the template path stays
        // relative.
        Assert.Equal(WebTemplate, dte.Solution.TemplatePath);
    }
}
