using System.Collections.Generic;
using DaldeZo.Reviewer.Core;
using SysaLix.Briterio.Collections;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services
{
    /// <summary>
    /// The board sides of the current lot, as the main window lists them.
    /// </summary>
    internal interface IBoardManagerService : IRoleInterface
    {
        IObservableList<BoardSideItem> BoardSideList { get; }
        string LotNumber { get; }
        /// <summary>
        /// The folder holding one sub-folder per board side.
        /// </summary>
        string ResultPath { get; }
    }

    internal interface IBoardManager
    {
        IReadOnlyList<BoardSideItem> BoardSideItems { get; }
    }
}
