/*
 * Mirrors a BlockContext's results into two bound lists: FlawItems has every flaw of the last
 * inspection, DisplayFlawItems those passing the type filter. Handlers for the context's events do
 * their list work on the constructing thread, marshaling there with a blocking Send when raised
 * elsewhere. They then raise this class's ClearResult or UpdateImages.
 */
using DaldeZo.Common.Dto;
using DaldeZo.Core;
using DaldeZo.Core.Camera;

namespace TestTool;

sealed class BlockContextViewModel : IDisposable
{
    private BlockContext _blockContext;
    // No filter at first: Unkown shows every flaw (it is -1, not the enum's default).
    private FlawType _flawType = FlawType.Unkown;
    /// <summary>
    /// Captured at construction, so the view model must be created on the thread that owns the
    /// bound lists, one that has a SynchronizationContext.
    /// </summary>
    readonly System.Threading.SynchronizationContext _synchronizationContext;
    readonly int _threadId;

    public CustomBindingList<FlawItem> FlawItems { get; } = [];
    public CustomBindingList<FlawItem> DisplayFlawItems { get; } = [];

    public BlockContextViewModel()
    {
        _synchronizationContext = System.Threading.SynchronizationContext.Current;
        _threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
    }

    /// <summary>
    /// Unsubscribes any previous context first, so switching contexts, or passing the same one
    /// again, leaves one subscription per event.
    /// </summary>
    public void Init(BlockContext blockContext)
    {
        if (_blockContext != null)
        {
            _blockContext.InspectionFinished -= OnInspectionFinished;
            _blockContext.ClearResult -= OnClearResult;
        }

        _blockContext = blockContext;
        _blockContext.InspectionFinished += OnInspectionFinished;
        _blockContext.ClearResult += OnClearResult;
    }

    void OnClearResult(object sender, EventArgs e)
    {
        if (_threadId != System.Threading.Thread.CurrentThread.ManagedThreadId)
        {
            // Send blocks until the lists are cleared, so Inspect continues only after they are
            // empty.
            _synchronizationContext.Send(_ =>
            {
                FlawItems.Clear();
                DisplayFlawItems.Clear();
                ClearResult?.Invoke(this, e);
            }, null);
            return;
        }
        FlawItems.Clear();
        DisplayFlawItems.Clear();
        ClearResult?.Invoke(this, e);
    }

    void OnInspectionFinished(object sender, EventArgs e)
    {
        UpdateUI();
    }

    void UpdateUI()
    {
        // Checked before marshaling, so a result without a flaw list never reaches the UI thread.
        if (_blockContext?.Result.FlawList == null)
            return;

        if (_threadId != System.Threading.Thread.CurrentThread.ManagedThreadId)
        {
            _synchronizationContext.Send(_ => UpdateUI(), null);
            return;
        }

        System.Diagnostics.Debug.WriteLine($"{_blockContext.Result.SuspectedFlawList?.Length}", "注意");

        FlawItems.Clear();

        FlawItems.AddRange(_blockContext.Result.FlawList.Select(flaw => new FlawItem
        {
            SamplePos = new(flaw.SampleX, flaw.SampleY),
            FlawType = flaw.Type,
            FlawValue = flaw.FlawValue
        }));

        UpdateDisplayFlawItems();
        OnUpdateImages();
    }

    void UpdateDisplayFlawItems()
    {
        if (_blockContext?.Result.FlawList == null)
            return;
        if (_threadId != System.Threading.Thread.CurrentThread.ManagedThreadId)
        {
            _synchronizationContext.Send(_ => UpdateDisplayFlawItems(), null);
            return;
        }
        DisplayFlawItems.Clear();
        if (_flawType == FlawType.Unkown)
        {
            DisplayFlawItems.AddRange(FlawItems);
        }
        else
        {
            // Keeps only flaws of exactly the chosen type.
            DisplayFlawItems.AddRange(FlawItems.Where(d => d.FlawType == _flawType));
        }
    }

    /// <summary>
    /// Filters the last result again without a new inspection; with no result yet, only the stored
    /// filter changes.
    /// </summary>
    public void SetFlawTypeFilter(FlawType flawType)
    {
        _flawType = flawType;
        UpdateDisplayFlawItems();
    }

    public event EventHandler UpdateImages;
    public event EventHandler ClearResult;

    /// <summary>
    /// Only detaches from the context; neither the context nor its Result images are disposed.
    /// </summary>
    public void Dispose()
    {
        if (_blockContext != null)
        {
            _blockContext.InspectionFinished -= OnInspectionFinished;
            _blockContext.ClearResult -= OnClearResult;
        }
    }

    void OnUpdateImages()
    {
        UpdateImages?.Invoke(this, EventArgs.Empty);
    }
}
