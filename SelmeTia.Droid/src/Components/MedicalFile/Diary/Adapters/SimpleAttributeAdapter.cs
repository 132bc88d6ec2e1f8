/*
 * Backs a list of attribute names with one extra row at the end for adding a new name. GetView
 * inflates a new row each time. It shows the name label for list positions and only the add label
 * for the last position. UpdateModel replaces the list and posts the change notification to the UI
 * thread.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Adapters
{
	public class SimpleAttributeAdapter : BaseAdapter<string>
	{
        private Activity _activity;
		private List<string> _model;

		public SimpleAttributeAdapter (List<string> model, Activity activity)
		{
			this._model = model;
            this._activity = activity;
		}

        public void UpdateModel(List<string> model)
        {
            this._model = model;
            // Only the notification is posted to the UI thread; the list is swapped on the calling
            // thread.
            _activity.RunOnUiThread(() => NotifyDataSetChanged());
        }

        /// <summary>
        /// Derives from Java.Lang.Object, through the Java.Lang using, because View.Tag only
        /// accepts Java objects.
        /// </summary>
        public class AttrViewHolder : Object
        {
            public TextView TxtName { get; set; }
            public TextView AddNew { get; set; }
        }

        public override int Count {
            get {
                // One extra row for the add entry.
                return _model.Count + 1;
            }
        }

        public override long GetItemId (int position)
        {
            return position;
        }

        public string GetItemById (int position)
        {
            // Reads the list directly, so the add-row position is out of range and throws, unlike
            // the indexer.
            return _model[position];
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            Android.Views.View view = _activity.LayoutInflater.Inflate(Resource.Layout.rcrv_diary_input_notities_liggingen_item, null);
			var holder = new AttrViewHolder
			{
				TxtName = view.FindViewById<TextView>(Resource.Id.untv_diary_input_notities_liggingen_item),
				AddNew = view.FindViewById<TextView>(Resource.Id.addtv_diary_input_notities_hulpmiddelen_item)
			};
			
			view.Tag = holder;

			// The position equal to the list count is the add row.
			if (position == _model.Count)
			{
                holder.AddNew.Visibility = ViewStates.Visible;
                holder.TxtName.Visibility = ViewStates.Gone;
			}
			else
			{
                holder.AddNew.Visibility = ViewStates.Gone;
                holder.TxtName.Visibility = ViewStates.Visible;
				holder.TxtName.Text = this[position];
			}
			 
			return view;
        }

        public override string this[int index]
        {
            get
            {
                // Returns null for the add row and any later position.
                if (index < this._model.Count)
                    return this._model[index];
                else
                    return null;
            }
        }
	}
}
