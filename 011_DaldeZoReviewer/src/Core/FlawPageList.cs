using System;
using System.Collections.Generic;
using System.Linq;

using SysaLix.Common;

namespace DaldeZo.Reviewer.Core;

internal class FlawPageList<T>
{
    IReadOnlyList<T>? _items;

    /// <summary>
    /// -1 means no page yet, so Init's assignment of page 0 differs from the current value and
    /// fills PageItems.
    /// </summary>
    private int _pageIndex = -1;
    /// <summary>
    /// 当前页码, 从 0 开始计数
    /// </summary>
    public int PageIndex
    {
        get => _pageIndex;
        set
        {
            if (_pageIndex == value)
                return;
            if (value < 0)
                return;
            // With no items, TotalPages is 0 and any index is rejected, so the index stays at -1
            // and PageItems stays empty.
            if (value > TotalPages - 1)
                return;
            _pageIndex = value;
            OnPageIndexChanged();
        }
    }

    /// <summary>
    /// 每一页的容量
    /// </summary>
    public int PageSize { get; private set; }

    /// <summary>
    /// 总页数
    /// </summary>
    public int TotalPages { get; private set; }

    /// <summary>
    /// 总数据容量
    /// </summary>
    public int TotalCount { get; private set; }

    /// <summary>
    /// 当前页中的数据
    /// </summary>
    public T[] PageItems { get; private set; } = [];

    public bool NextPage()
    {
        // Relies on the index setter rejecting out-of-range values, so an empty list with index -1
        // returns true here but does not move.
        if (PageIndex == TotalPages - 1)
            return false;
        PageIndex++;
        return true;
    }
    public bool PreviousPage()
    {
        if (PageIndex == 0)
            return false;
        PageIndex--;
        return true;
    }


    /// <summary>
    /// 初始化数据集合
    /// </summary>
    /// <param name="items">数据集合</param>
    /// <param name="pageSize">页容量</param>
    /// <returns></returns>
    public ActionResultValue Init(IReadOnlyList<T> items, int pageSize, int curPageIndex = 0)
    {
        _items = items;
        PageSize = pageSize;
        TotalCount = items.Count;
        // Rounds up, so a partial last page counts: 23 items with page size 10 gives 3 pages.
        TotalPages = (int)Math.Ceiling((float)TotalCount / PageSize);
        // Reset to "no page yet" so the setter always refreshes PageItems, even for the same index.
        _pageIndex = -1;
        PageItems = [];
        PageIndex = curPageIndex;
        return ActionResultValue.OK;
    }

    private void OnPageIndexChanged()
    {
        // Page 2 with size 10 covers items 20 to 29; the last page may hold fewer.
        PageItems = _items!.Skip(PageSize * PageIndex).Take(PageSize).ToArray();
        PageIndexChanged?.Invoke(this, EventArgs.Empty);
    }
    public event EventHandler? PageIndexChanged;
}
