using DaldeZo.Common.Dto;

namespace DaldeZo.Reviewer.Core
{
    /// <summary>
    /// One flaw on a review page; its verdict is the one kept in the side's FlawItemContext.
    /// </summary>
    internal class FlawViewItem
    {
        private readonly FlawItemContext _context;

        public FlawViewItem(BoardSideContext boardSideContext, FlawItemContext context)
        {
            BoardSideContext = boardSideContext;
            _context = context;
        }

        public BoardSideContext BoardSideContext { get; }

        public FlawItem Item => _context.FlawItem;

        public ResultType ResultType
        {
            get => _context.ResultType;
            set => _context.ResultType = value;
        }

        /// <summary>
        /// The key under which BoardSideContext keeps the flaw's block: its origin "X_Y".
        /// </summary>
        public string BlockKey => $"{Item.BlockId.X}_{Item.BlockId.Y}";
    }
}
