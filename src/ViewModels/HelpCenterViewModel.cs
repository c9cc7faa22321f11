/*
 * Two view models present help content from HelpContentService: a help center and a guided tour.
 * The help center builds a category list from the service index and filters topics by category and
 * a culture-aware search. Each time the selected topic changes, it loads up to three screenshot
 * bitmaps and disposes the previous ones. The tour moves through the index's tour steps and calls
 * the supplied navigate callback with each step's page before raising change notifications for its
 * texts. Both view models subscribe to the service's Changed event when constructed and
 * unsubscribe in Dispose.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Markdig;
using Pelritor.App.Services;
using System.Globalization;
namespace Pelritor.App.ViewModels;
public sealed partial class HelpCenterViewModel:ObservableObject,IDisposable
{
    /// <summary>
    /// While _refreshing is set, changing the category does not trigger Filter, so Refresh filters
    /// only once, after the categories are rebuilt.
    /// </summary>
    private readonly HelpContentService _help; private bool _refreshing;
    [ObservableProperty] private string _search="";
    [ObservableProperty] private HelpCategoryChoice? _selectedCategory;
    [ObservableProperty] private HelpTopicView? _selectedTopic;
    public IReadOnlyList<HelpCategoryChoice> Categories{get;private set;}=[];
    public IReadOnlyList<HelpTopicView> Topics{get;private set;}=[];
    public IReadOnlyList<HelpScreenshotView> Screenshots{get;private set;}=[];
    /// <summary>
    /// The first topic whose PageId equals contextPage is preselected; if none matches, the first
    /// topic is selected.
    /// </summary>
    public HelpCenterViewModel(HelpContentService help,string? contextPage=null)
    {_help=help;Refresh();SelectedTopic=Topics.FirstOrDefault(topic=>topic.Definition.PageId==contextPage)??Topics.FirstOrDefault();help.Changed+=OnContentChanged;}
    /// <summary>
    /// Steps are numbered from one, so the second step text becomes step 2, and the array is
    /// rebuilt on every read.
    /// </summary>
    public IReadOnlyList<HelpStepView> Steps=>SelectedTopic?.Text.Steps.Select((text,i)=>new HelpStepView(i+1,text)).ToArray()??[];
    public IReadOnlyList<string> Details=>SelectedTopic?.Text.Details??[];
    public IReadOnlyList<string> Warnings=>SelectedTopic?.Text.Warnings??[];
    public bool HasDetails=>Details.Count>0;
    public bool HasWarnings=>Warnings.Count>0;
    /// <summary>
    /// Only a topic that has a page id and is not marked advanced can open its page.
    /// </summary>
    public bool CanOpenPage=>SelectedTopic?.Definition.PageId is not null&&SelectedTopic.Definition.Advanced==false;
    public bool IsAdvancedTopic=>SelectedTopic?.Definition.Advanced==true;
    public bool IsEmpty=>Topics.Count==0;
    /// <summary>
    /// An id that is not in the filtered Topics leaves the current selection unchanged.
    /// </summary>
    public void SelectTopic(string id)=>SelectedTopic=Topics.FirstOrDefault(topic=>topic.Id==id)??SelectedTopic;private void OnContentChanged(object? sender,EventArgs e)=>Refresh();
    private void Refresh()
    {
        // Ids are captured first because the rebuilt lists hold new objects, so the previous
        // choices are restored by matching ids.
        _refreshing=true;string? selected=SelectedTopic?.Id,category=SelectedCategory?.Id;
        // The leading entry has an empty Id, which Filter treats as no category restriction.
        Categories=new[]{new HelpCategoryChoice("",_help.Text("allTopics"))}.Concat(_help.Index.Categories.OrderBy(c=>c.Order).Select(c=>new HelpCategoryChoice(c.Id,_help.Content.Categories[c.Id]))).ToArray();
        // If the previous category no longer exists, the selection falls back to the all-topics
        // entry.
        SelectedCategory=Categories.FirstOrDefault(c=>c.Id==category)??Categories[0];_refreshing=false;OnPropertyChanged(nameof(Categories));Filter();SelectedTopic=Topics.FirstOrDefault(t=>t.Id==selected)??Topics.FirstOrDefault();
    }
    private void Filter()
    {
        string? selected=SelectedTopic?.Id;string search=Search.Trim();
        // Topics are sorted by their category's Order and then their own Order, and every topic's
        // category must exist in the index or First throws. The search text is matched against the
        // title, summary, keywords and steps joined together, ignoring case and accents, so "cafe"
        // finds "Café".
        Topics=_help.Index.Topics.OrderBy(t=>_help.Index.Categories.First(c=>c.Id==t.Category).Order).ThenBy(t=>t.Order).Where(t=>string.IsNullOrEmpty(SelectedCategory?.Id)||t.Category==SelectedCategory.Id).Select(t=>new HelpTopicView(t,_help.Content.Topics[t.Id])).Where(t=>search.Length==0||CultureInfo.CurrentUICulture.CompareInfo.IndexOf(string.Join(' ',[t.Title,t.Summary,..t.Text.Keywords,..t.Text.Steps]),search,CompareOptions.IgnoreCase|CompareOptions.IgnoreNonSpace)>=0).ToArray();
        // The previous topic stays selected if it survived filtering; otherwise the first topic is
        // selected, or null when the list is empty.
        OnPropertyChanged(nameof(Topics));OnPropertyChanged(nameof(IsEmpty));SelectedTopic=Topics.FirstOrDefault(t=>t.Id==selected)??Topics.FirstOrDefault();
    }
    partial void OnSearchChanged(string value)=>Filter();
    partial void OnSelectedCategoryChanged(HelpCategoryChoice? value){if(!_refreshing)Filter();}
    partial void OnSelectedTopicChanged(HelpTopicView? value)
    {
        DisposeImages();var images=new List<HelpScreenshotView>();
        // At most three screenshots are loaded, and any whose uri does not resolve is skipped. Alt
        // text falls back to the topic title, and the notice is set only for fallback images.
        if(value is not null)foreach(string screenshot in value.Definition.Screenshots.Take(3)){var (uri,fallback)=_help.Screenshot(screenshot);if(uri is null)continue;using var stream=AssetLoader.Open(uri);var bitmap=new Bitmap(stream);images.Add(new(bitmap,value.Text.ScreenshotAlts.GetValueOrDefault(screenshot,value.Title),fallback?_help.Text("screenshotNotice"):"",_help.Text("screenshotVersion")+": "+(_help.Index.Screenshots[screenshot].SourceVersion=="development-after-alpha.12"?_help.Text("developmentPreview"):_help.Index.Screenshots[screenshot].SourceVersion)));}
        // These properties all derive from SelectedTopic, so they are raised by hand.
        Screenshots=images;foreach(string name in new[]{nameof(Steps),nameof(Details),nameof(Warnings),nameof(HasDetails),nameof(HasWarnings),nameof(CanOpenPage),nameof(IsAdvancedTopic),nameof(Screenshots)})OnPropertyChanged(name);
    }
    /// <summary>
    /// Screenshots is emptied after disposal, so a second call disposes nothing twice.
    /// </summary>
    private void DisposeImages(){foreach(HelpScreenshotView image in Screenshots)image.Image.Dispose();Screenshots=[];}
    public void Dispose(){_help.Changed-=OnContentChanged;DisposeImages();}
}
public sealed partial class HelpTourViewModel:ObservableObject,IDisposable
{
    private static readonly HashSet<string> SafePages=new(){"home","toolbar","general","engines","jobs"};
    private readonly HelpContentService _help;private readonly Action<string?> _navigate;
    [ObservableProperty] private bool _isOpen;
    [ObservableProperty] private int _stepIndex;
    /// <summary>
    /// Throws InvalidDataException if any tour step's page is outside SafePages.
    /// </summary>
    public HelpTourViewModel(HelpContentService help,Action<string?> navigate)
    {_help=help;_navigate=navigate;help.Changed+=OnContentChanged;if(help.Index.Tour.Any(step=>!SafePages.Contains(step.PageId)))throw new InvalidDataException("A tour step requests an unsafe page.");}
    /// <summary>
    /// Indexing assumes a non-empty tour and a valid StepIndex.
    /// </summary>
    public HelpTourDefinition Step=>_help.Index.Tour[StepIndex];
    public string Title=>_help.Content.Tour[Step.Id].Title;
    public string Body=>_help.Content.Tour[Step.Id].Body;
    /// <summary>
    /// The position is shown from one: index 2 of 5 steps gives 3 and 5.
    /// </summary>
    public string Progress=>_help.Format("tourProgress",StepIndex+1,_help.Index.Tour.Count);
    public bool CanPrevious=>StepIndex>0;
    public bool IsLast=>StepIndex==_help.Index.Tour.Count-1;
    public string NextText=>_help.Text(IsLast?"tourFinish":"tourNext");
    /// <summary>
    /// FindIndex returns -1 when no step matches, and Math.Max turns that into the first step.
    /// </summary>
    public void Start(string? pageId=null){int found=_help.Index.Tour.FindIndex(step=>step.PageId==pageId);StepIndex=Math.Max(0,found);IsOpen=true;ShowStep();}
    /// <summary>
    /// On the last step, Next closes the tour instead of advancing.
    /// </summary>
    public void Next(){if(IsLast){Close();return;}StepIndex++;ShowStep();}public void Previous(){if(CanPrevious){StepIndex--;ShowStep();}}
    public void Repeat(){StepIndex=0;IsOpen=true;ShowStep();}public void Close()=>IsOpen=false;
    private void ShowStep(){_navigate(Step.PageId);RefreshTexts();}private void OnContentChanged(object? sender,EventArgs e)=>RefreshTexts();
    /// <summary>
    /// These computed values depend on StepIndex and the content, so each is raised explicitly.
    /// </summary>
    private void RefreshTexts(){foreach(string name in new[]{nameof(Step),nameof(Title),nameof(Body),nameof(Progress),nameof(CanPrevious),nameof(IsLast),nameof(NextText)})OnPropertyChanged(name);}
    public void Dispose()=>_help.Changed-=OnContentChanged;
}
