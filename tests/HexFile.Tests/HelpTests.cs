/*
 * Drives the help centre and the guided tour over the help content that HelpContentService
 * provides. The centre tests cover the opening topic, the full topic order, how a category narrows
 * the list, an accent-free search match and the empty state. The tour test records each page the
 * tour asks to show.
 */
using Avalonia.Headless.XUnit;
using Pelritor.App.Services;
using Pelritor.App.ViewModels;

namespace Pelritor.App.Tests;

/// <summary>The help center and the page tour over the help content the program ships.</summary>
public class HelpTests
{
    [AvaloniaFact]
    public void TheCenterOpensOnThePageTopicAndFiltersByCategory()
    {
        using var vm = new HelpCenterViewModel(AppHost.Get<HelpContentService>(), "jobs");
        Assert.Equal("jobs", vm.SelectedTopic?.Id);
        Assert.True(vm.CanOpenPage);
        Assert.Equal(["home", "jobs", "engines", "toolbar", "theme", "about"], vm.Topics.Select(topic => topic.Id));

        // Jobs is not a setup topic, so narrowing the list moves the selection to engines, the
        // first topic in it.
        vm.SelectedCategory = vm.Categories.Single(category => category.Id == "setup");
        Assert.Equal(["engines", "toolbar", "theme"], vm.Topics.Select(topic => topic.Id));
        Assert.Equal("engines", vm.SelectedTopic?.Id);
    }

    [AvaloniaFact]
    public void SearchIgnoresAccentsAndNoHitEmptiesTheSelection()
    {
        using var vm = new HelpCenterViewModel(AppHost.Get<HelpContentService>(), "about");
        vm.Search = "resume";
        Assert.Equal(["home"], vm.Topics.Select(topic => topic.Id));
        Assert.Equal("home", vm.SelectedTopic?.Id);

        vm.Search = "no such words";
        Assert.True(vm.IsEmpty);
        Assert.Null(vm.SelectedTopic);
        Assert.Empty(vm.Steps);
    }

    [AvaloniaFact]
    public void TheTourWalksThePagesAndClosesOnTheLastNext()
    {
        var pages = new List<string?>();
        // Each page the tour asks to show is appended to pages through this callback.
        using var tour = new HelpTourViewModel(AppHost.Get<HelpContentService>(), pages.Add);
        tour.Start("jobs");
        Assert.Equal("Step 2 of 4", tour.Progress);
        tour.Previous();
        tour.Next();
        tour.Next();
        tour.Next();
        Assert.Equal("Finish", tour.NextText);
        Assert.True(tour.IsOpen);
        // Trace: Start shows jobs (step 2), Previous shows home, and three Nexts show jobs,
        // toolbar and engines (step 4 of 4, Finish). This last Next closes the tour without adding
        // a page.
        tour.Next();

        Assert.False(tour.IsOpen);
        Assert.Equal(["jobs", "home", "jobs", "toolbar", "engines"], pages);
    }
}
