/*
 * Supplies cells for a grid of image media items followed by one add-image cell. The count is one
 * more than the list, and the indexer returns null for that last position. GetView builds a fresh
 * square ImageView on each call, styles the last position as the add button and loads every other
 * image on a background thread. Loaded bitmaps are passed back to the UI thread before they are
 * set on the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.IO;
using SelmeTia.Models.UserDB;
using System.Threading;
using SelmeTia.Droid.Helpers;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Adapters
{
    public class ImageAdapter : BaseAdapter<Object>
	{
		public Activity activity;
        List<TimeLineEntryMedia> imageList;


        public ImageAdapter(List<TimeLineEntryMedia> _imageList, Activity _activity)
		{
			this.activity = _activity;
            this.imageList = _imageList;
		}

        public void UpdateModel(List<TimeLineEntryMedia> _imageList)
        {
            this.imageList = _imageList;
            NotifyDataSetChanged();
            Logger.Log("model updated, count = " + this.Count);
            
        }

        public override int Count {
			get {
                return imageList.Count + 1;
			}
		}

		public override long GetItemId(int position)
		{
			// Every position reports id 0.
			return 0;
		}


        public override Object this[int index] {
			get {
                // The extra add cell has no media item, so it yields null.
                if (index < this.imageList.Count)
                {
                    return this.imageList.ElementAt(index);
                }
                return null;
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
            ImageView imageView = new ImageView(this.activity);
            var scale = activity.Resources.DisplayMetrics.Density;

            var widthHeight = 240; //dp
            // 240 dp is converted to pixels by screen density: at density 2.0 the cell is 480 ×
            // 480 px, and the bitmap is resized to that size.
            var pixelSize = (int)(scale * widthHeight);
            Logger.Log("pixel size: " + pixelSize);
			if (position == imageList.Count) {
                imageView.LayoutParameters = new GridView.LayoutParams(pixelSize, pixelSize);
                imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                imageView.SetPadding(8, 8, 8, 8);
                imageView.SetBackgroundResource(Resource.Drawable.shadow_button_add_image);
			} else {
                imageView.LayoutParameters = new GridView.LayoutParams(pixelSize, pixelSize);
                imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                imageView.SetPadding(8, 8, 8, 8);

                Logger.Log("position: " + position);
                // Decoding runs off the UI thread, and the returned view stays empty until the
                // bitmap arrives. The closure holds this call's imageView and position.
                new Thread(new ThreadStart(delegate{
                    try
                    {
                        File imgFile = new File(imageList[position].FileName);
                        Bitmap bitmap = BitmapHelpers.LoadAndResizeBitmap(imgFile.Path, pixelSize, pixelSize);
                        if (bitmap == null)
                        {
                            Logger.Log("is null");
                            // One retry after a one-second pause if the first load returned null;
                            // if it is still null the cell stays empty.
                            System.Threading.Thread.Sleep(1000);
                            bitmap = BitmapHelpers.LoadAndResizeBitmap(imgFile.Path, pixelSize, pixelSize);
                        }
                        if (bitmap != null)
                            activity.RunOnUiThread(() =>
                            {
                                imageView.SetImageBitmap(bitmap);
                            });
                    }
                    catch { }
                })).Start();
			}
			return imageView;
		}
	}
}
