/*
 * Shows a list of view items as child views stacked in one LinearLayoutCompat instead of a
 * recycler, with one view holder per item. UpdateView stores the items and then works on the UI
 * thread. If the container is empty it builds the children at once; otherwise it fades the old
 * children out, rebuilds them and fades back in. ViewItems and _viewHolders share indices, so
 * UpdateViewItem and GetStringValue find an item by identifier in ViewItems and use that same
 * index for its holder. OnCreateView must run before any update, because llView is only assigned
 * there.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Components.Generic.ViewHolders;
using SelmeTia.Droid.Helpers;
using SelmeTia.ViewModels.Interfaces;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.Abstracts
{
    public abstract partial class AbstractLinearViewFragment : AbstractListViewFragment
    {
        LinearLayoutCompat llView;
        /// <summary>
        /// Holds the holders in the same order as ViewItems. The list is rebuilt from scratch on
        /// each AddAllViews, so holder i always belongs to ViewItems[i] of the last completed fill.
        /// </summary>
        private List<AbstractViewHolder> _viewHolders;
        private List<ViewItem> ViewItems;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.FragmentLinearView, container, false);
            llView = view.FindViewById<LinearLayoutCompat>(Resource.Id.llView);
            return view;
        }

        public override void UpdateView(List<ViewItem> viewItems)
        {
            ResourceHelper.HideKeyboard(Activity);

            // The list is stored before the UI-thread work runs, so lookups by identifier already
            // see the new list while the fade-out still shows the old holders.
            ViewItems = viewItems;
            Activity.RunOnUiThread(() =>
            {
                // Existing children mean an earlier list is on screen, so the swap is animated; an
                // empty container is filled directly.
                if (llView.ChildCount != 0)
                {
                    UpdateViewAnimated(viewItems);
                }
                else
                {
                    AddAllViews(viewItems);
                }
            });
        }

        private void UpdateViewAnimated(List<ViewItem> viewItems)
        {
            Animation inAnimation = AnimationUtils.LoadAnimation(Context, Resource.Animation.fade_in);
            Animation outAnimation = AnimationUtils.LoadAnimation(Context, Resource.Animation.fade_out);
            // Children are replaced only when the fade-out ends, so the old content stays visible
            // for the whole fade; the fade-in then plays on the new children.
            outAnimation.AnimationEnd += (_, __) =>
            {
                llView.RemoveAllViews();
                AddAllViews(viewItems);
                llView.StartAnimation(inAnimation);
            };
            llView.StartAnimation(outAnimation);
        }

        private void AddAllViews(List<ViewItem> viewItems)
        {
            // Replaces the holder list, so holders from an earlier fill are dropped and indices
            // restart at zero.
            _viewHolders = new List<AbstractViewHolder>();
            // Loops over a copy of the items, so the caller changing its list during the loop does
            // not change which views are added.
            ViewItem[] array = new ViewItem[viewItems.Count];
            viewItems.CopyTo(array);
            Array.ForEach(array, viewItem =>
            {
                var holder = ConvertToView(viewItem);
                _viewHolders.Add(holder);
                llView.AddView(holder.ItemView);
                holder.OnBind(viewItem.Item);
            });
        }

        public override void UpdateViewItem(ViewItem viewItem)
        {
            var viewItemIndex = ViewItems.FindIndex(v => v.Identifier == viewItem.Identifier);
            // Returns when the identifier is unknown or has no holder yet; for example, index 3
            // with only 3 holders fails because 3 + 1 > 3.
            if (viewItemIndex < 0 || viewItemIndex + 1 > _viewHolders.Count) { return; }
            Activity.RunOnUiThread(() =>
            {
                // Replaces the stored item and rebinds only that holder; the child view itself is
                // not recreated.
                ViewItems[viewItemIndex] = viewItem;
                _viewHolders[viewItemIndex].OnBind(viewItem.Item);
            });
        }

        public override string GetStringValue(string identifier)
        {
            var index = ViewItems.FindIndex(v => v.Identifier == identifier);
            if(index >= 0)
            {
                // Only InputField items yield a value; other item types or a null item give null.
                return (ViewItems[index]?.Item as InputField)?.Value;
            }

            return null;
        }

        /// <summary>
        /// Creates a holder for the item's view type. Email and PhoneNumber input fields also hand
        /// RequestHint to an InputFieldViewHolder; all other items get no callback.
        /// </summary>
        AbstractViewHolder ConvertToView(ViewItem viewItem)
        {
            var viewHolder = ViewHolderGetter.CreateViewHolder(Context, null, viewItem.ViewType);

            if (viewItem.Item is InputField inputField)
            {
                switch (inputField.Type)
                {
                    case InputFieldType.Email:
                    case InputFieldType.PhoneNumber:
                        (viewHolder as InputFieldViewHolder)?.SetRequestHintCallback(RequestHint);
                        break;
                }
            }

            return viewHolder;
        }
    }
}
