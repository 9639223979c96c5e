namespace SysaLix.Briterio
{
    namespace @_
    {
        /// <summary>
        /// What changed in an observable list; see <see cref="ListEventArgs{TItem}"/>.
        /// </summary>
        public enum ListAction
        {
            Add,
            AddRange,
            Remove,
            Insert,
            Replace,
            Clear,
        }
    }
}
