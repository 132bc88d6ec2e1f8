/*
 * Shows selectable icons, one ImageView per entry of a dictionary whose keys are drawable resource
 * ids and whose values are the matching IconType. A position maps to an entry through the
 * dictionary's enumeration order. GetItemId, GetIconType and GetView all use the same ElementAt
 * lookup, so the id, icon type and image at a clicked position stay paired.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.Intake.Adapters
{
    public class IconSelectorAdapter : BaseAdapter
    {
        private Dictionary<int, SelmeTia.Models.Intakes.IconType> _thumbs;
        private readonly Context _context;

        public IconSelectorAdapter(Context c, Dictionary<int, SelmeTia.Models.Intakes.IconType> thumbs)
        {
            _context = c;
            _thumbs = thumbs;
        }

        public override int Count => _thumbs.Count;

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            // Returns the drawable resource id itself, so a caller can use the item id directly as
            // an image resource.
            return _thumbs.Keys.ElementAt(position);
        }

        public SelmeTia.Models.Intakes.IconType GetIconType(int position)
        {
            return _thumbs.Values.ElementAt(position);
        }

        // create a new ImageView for each item referenced by the Adapter
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ImageView imageView;
            if (convertView == null)
            {
                imageView = (ImageView)LayoutInflater.From(parent.Context).Inflate(Resource.Layout.CellIconSelector, parent, false);
            }
            else
            {
                imageView = (ImageView)convertView;
            }

            imageView.SetImageResource(_thumbs.Keys.ElementAt(position));
            // Tinted black on every bind, including reused views.
            BitmapHelpers.FilterColorImageView(imageView, Resource.Color.black);

            return imageView;
        }
    }
}
