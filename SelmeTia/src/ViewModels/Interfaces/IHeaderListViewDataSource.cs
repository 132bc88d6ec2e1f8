/*
 * Adds a header area and a bottom area to the list data source, each replaced from a list, plus
 * single-item header updates.
 */
using System.Collections.Generic;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.ViewModels.Interfaces
{
    public interface IHeaderListViewDataSource : IListViewDataSource
    {
        void UpdateHeaderView(List<ViewItem> viewItems);
        void UpdateHeaderViewItem(ViewItem viewItem);
        void UpdateBottomView(List<ViewItem> viewItems);
    }
}
