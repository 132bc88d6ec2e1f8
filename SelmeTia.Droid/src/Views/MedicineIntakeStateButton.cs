/*
 * An image button that shows a medicine intake state as an icon. Every constructor runs init,
 * which sets the default state and the plain circle image without going through the State setter.
 * Setting State afterwards picks the matching drawable.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using static SelmeTia.Models.UserDB.DashboardCardContentMedicine;
using System;
namespace SelmeTia.Droid.Views
{
   public class MedicineIntakeStateButton : ImageButton
   {
      private MedicineTakenState _state;
      public MedicineTakenState State
      {
         get
         {
            return _state;
         }

         set
         {
            _state = value;
            SetImage();
         }
      }

      public MedicineIntakeStateButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
      {
         init();
      }

      public MedicineIntakeStateButton(Context context) : base(context)
      {
         init();
      }

      public MedicineIntakeStateButton(Context context, IAttributeSet attrs) : base(context, attrs)
      {
         init();
      }

      public MedicineIntakeStateButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
      {
         init();
      }

      public MedicineIntakeStateButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
      {
         init();
      }

      private void init()
      {
         // The field is assigned directly, so no image lookup runs during construction.
         _state = default(MedicineTakenState);
         SetBackgroundResource(Android.Resource.Color.Transparent);
         SetImageResource(Resource.Drawable.circle_12);
      }

      private void SetImage()
      {
         // The circle is also the fallback for any state not listed below.
         int rid = Resource.Drawable.circle_12;
         switch (State)
         {
            case MedicineTakenState.Default:
            case MedicineTakenState.Reminded:
               rid = Resource.Drawable.circle_12;
               break;
            case MedicineTakenState.Taken:
               rid = Resource.Drawable.icon_action_check;
               break;
            case MedicineTakenState.Canceled:
               rid = Resource.Drawable.icon_close;
               break;
         }
         SetImageResource(rid);
         // Reminded shares the circle drawable with Default and is told apart only by the yellow
         // tint applied here.
         if(State == MedicineTakenState.Reminded)
         {
            // This tints the button's current Drawable, so it must run after SetImageResource
            // above.
            BitmapHelpers.FilterColorDrawables(Context, Drawable, Resource.Color.yellow);
         }
      }
   }
}
