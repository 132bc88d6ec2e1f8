/*
 * What a list view exposes to its view model: it can replace all items, or update, insert, remove,
 * read or scroll to items addressed by string identifier. Scrolling highlights nothing unless a
 * duration is passed.
 */
using System.Collections.Generic;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.ViewModels.Interfaces
{
    public interface IListViewDataSource
    {
        void UpdateView(List<ViewItem> viewItems);
        void UpdateViewItem(ViewItem viewItem);
        void InsertBelow(string identifier, ViewItem viewItem);
        void RemoveViewItem(string identifier);
        void RemoveViewItems(List<string> identifier);
        string GetStringValue(string identifier);
        void ScrollTo(string identifier, HighlightDuration highlightDuration = HighlightDuration.None);
    }
}
