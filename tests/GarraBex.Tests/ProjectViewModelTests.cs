/*
 * Tests the view model's mode filter without a service: projects are preset in memory, and the
 * filter's effect on the filtered list, the record count and the selection is checked.
 */
using System.Collections.ObjectModel;
using GarraBex.Models;
using Xunit;

public class ProjectViewModelTests
{
    private static ProjectViewModel WithProjects(params (int Id, ProjectType Type)[] projects) => new(new HttpClient(), "")
    {
        Projects = new ObservableCollection<Project>(projects.Select(p => new Project { ProjectId = p.Id, Type = p.Type }))
    };

    [Fact]
    public void ApplyModeFilter_SplitsResaleFromTheOtherTypesAndKeepsASelectionStillInView()
    {
        var vm = WithProjects((1, ProjectType.Resale), (2, ProjectType.Appraisal), (3, ProjectType.AppraiseNow));

        vm.ApplyModeFilter(true);
        Assert.Equal(new[] { 2, 3 }, vm.FilteredProjects.Select(p => p.ProjectId));
        Assert.Equal(2, vm.RecordCount);

        vm.SelectedProject = vm.FilteredProjects[1];
        vm.ApplyModeFilter(true);
        // A selection that is still in the new view survives the refilter.
        Assert.Equal(3, vm.SelectedProject?.ProjectId);

        vm.ApplyModeFilter(false);
        Assert.Equal(new[] { 1 }, vm.FilteredProjects.Select(p => p.ProjectId));
        // Switching to resale drops project 3 from view, so the selection is cleared.
        Assert.Null(vm.SelectedProject);
    }
}
