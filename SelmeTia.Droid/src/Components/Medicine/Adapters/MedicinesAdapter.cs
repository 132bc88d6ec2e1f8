/*
 * Holds the RecyclerView and ListView pieces that show medicines, prescriptions and order
 * products. An editable-amount holder writes typed numbers back into its bound view model. A
 * prescription adapter and holder open the edit screen for the tapped prescription. An
 * ArrayAdapter variant draws an icon at the start of each text row. ProductInfoViewHolder is a
 * shared holder whose OnBind overloads each fill the same text, color-tag, checkbox and
 * driving-warning views from a different model type. Click events are forwarded to handlers as the
 * holder's AdapterPosition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Widget;
using SelmeTia.Models;
using SelmeTia.Models.Helpers;
using SelmeTia.Models.MedicineDB;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Order;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Droid.Components.Generic.Activities;
using Android.Support.V7.Widget;
using Android.Views;
using Android.OS;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Components.Generic.Adapters;
using Android.Support.V4.Content;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Services;
using SelmeTia.Droid.Components.Generic.Abstracts;
using Android.Text.Style;
using Android.Text.Util;
using SelmeTia.ViewModels.Schedule;

namespace SelmeTia.Droid.Components.Medicine.Adapters
{
    public class MedicineEditAmountViewHolder : AbstractViewHolder
    {
        /// <summary>
        /// Set in OnBind and read by the TextChanged handler, so edits always go to the currently
        /// bound item.
        /// </summary>
        private MedicineAmountViewModel Product;
        private readonly TextView TxtTitle;
        private readonly TextView txtMedicineCode;
        private readonly TextView TxtDescription;
        private readonly TextView txtUnit;
        private readonly EditText EtAmount;

        public static AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.Item_Medicine_One_Liner_Editable, parent, false);
            return new MedicineEditAmountViewHolder(itemView);
        }

        private MedicineEditAmountViewHolder(View view) : base(view)
        {
            txtMedicineCode = view.FindViewById<TextView>(Resource.Id.txtMedicineCode);
            TxtTitle = view.FindViewById<TextView>(Resource.Id.TxtTitle);
            TxtDescription = view.FindViewById<TextView>(Resource.Id.TxtDescription);
            txtUnit = view.FindViewById<TextView>(Resource.Id.txtUnit);
            EtAmount = view.FindViewById<EditText>(Resource.Id.EtAmount);

            // The decimal watcher is attached before the TextChanged handler, so its subscription
            // comes first.
            EtAmount.AddDecimalTextWatcher();
            EtAmount.TextChanged += (sender, args) =>
            {   
                // A guard for text changes that happen while no item is bound yet. Those changes
                // are ignored.
                if (Product == null)
                {
                    return;
                }

                double outValue;
                if (EtAmount.TryGetDoubleValue(out outValue))
                {
                    // A parsed value is stored as a float, and the unit label is refreshed from
                    // the model after SetAmount, since the unit text is read again after the
                    // change.
                    Product.SetAmount((float)outValue);
                    txtUnit.Text = Product.Unit;
                }
                else
                {
                    // Text that does not parse is replaced by the model's current amount string.
                    // That assignment fires TextChanged again, this time with parseable text.
                    EtAmount.Text =  Product.AmountString;
                }
            };
        }

        public override View OnBind(object item)
        {
            var medicine = item as MedicineAmountViewModel;
            if (medicine == null)
            {
                // Only MedicineAmountViewModel items are accepted, and any other type fails loudly
                // here.
                throw new NotSupportedException("object type " + item.GetType().Name +
                                                " is not supported by AbstractViewHolder");
            }

            // Product is assigned before EtAmount.Text is set below. The TextChanged that this
            // assignment fires therefore writes the bound item's own amount back into that same
            // item, not into the previously bound one.
            Product = medicine;

            TxtTitle.Text = medicine.Title;
            TxtDescription.Text = medicine.SubTitle;
            txtMedicineCode.Text = medicine.Code;
            txtUnit.Text = medicine.Unit;
            EtAmount.Text = medicine.AmountString;
            // Moves the cursor to the end of the text, so typing appends to the shown amount.
            EtAmount.SetSelection(EtAmount.Text.Length);

            txtMedicineCode.SetMedicineCodeColor(medicine.Color);

            return View;
        }
    }
    
    public class PrescriptionsAdapter : RecyclerView.Adapter
    {
        private List<ILocalPrescription> prescriptions;

        public PrescriptionsAdapter()
        {
            prescriptions = new List<ILocalPrescription>();
        }
			
        /// <summary>
        /// Copies the array into a new list, so later changes to the caller's array do not affect
        /// the adapter. A full redraw is then requested.
        /// </summary>
        public void SetData(ILocalPrescription[] newData)
        {            
            prescriptions = new List<ILocalPrescription>();
            prescriptions.AddRange(newData);
			
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Inserts at position, which must be between 0 and the current count, and notifies only
        /// that single insertion so the RecyclerView can animate it.
        /// </summary>
        public void AddItem(int position, Prescription prescription)
        {
            prescriptions.Insert(position, prescription);

            NotifyItemInserted(position);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Item_Prescription, parent, false);

            return new PrescriptionViewHolder(itemView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as PrescriptionViewHolder;
            // The as-cast with ?. silently skips holders of any other type.
            viewHolder?.Bind(prescriptions[position]);
        }

        public override int ItemCount => prescriptions.Count;
    }

    class PrescriptionViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Kept from the last Bind so the click handler, attached once in the constructor, opens
        /// the prescription currently shown by this recycled holder.
        /// </summary>
        private string id;

        readonly TextView txtTitle;
        readonly TextView txtFrequency;
        readonly TextView txtAmount;

        public PrescriptionViewHolder(View itemView) : base(itemView)
        {
            txtTitle = itemView.FindViewById<TextView>(Resource.Id.txtTitle);
            txtFrequency = itemView.FindViewById<TextView>(Resource.Id.txtFrequency);
            txtAmount = itemView.FindViewById<TextView>(Resource.Id.txtAmount);

            itemView.Click += (sender, args) =>
            {
                // Before the first Bind the id is null, and a tap does nothing.
                if (id != null)
                {
                    txtTitle.Context.StartActivity(PrescriptionSetupActivity.NewIntent(txtTitle.Context, ConstructorType.Edit, id, null));
                }
            };
        }

        public void Bind(ILocalPrescription prescription)
        {
            txtTitle.Text = prescription.GetPrescriptionTitle();
            txtFrequency.Text = prescription.GetScheduleString();
            txtAmount.Text = prescription.GetAmountString();

            id = prescription.Id;
        }
    }

    public class ArrayAdapterWithIcon : ArrayAdapter<string>
    {
        /// <summary>
        /// Icon resource ids parallel to the items: entry i is drawn next to item i, so the list
        /// needs at least as many entries as there are items.
        /// </summary>
        private List<int> images;
        public ArrayAdapterWithIcon(Context context, string[] items, List<int> images) : base(context, Android.Resource.Layout.SimpleListItem1, items)
        {
            this.images = images;
        }

        public ArrayAdapterWithIcon(Context context, string[] items, int[] images) : base(context,
            Android.Resource.Layout.SimpleListItem1, items)
        {
            this.images = new List<int>();
            this.images.AddRange(images);
        }

        /// <summary>
        /// Reads the item texts from a text-array resource and the icons from a typed-array
        /// resource. GetResourceId returns -1 for entries that have no resource, and Recycle
        /// releases the typed array once the ids are copied.
        /// </summary>
        public ArrayAdapterWithIcon(Context context, int items, int images) : base(context, Android.Resource.Layout.SimpleListItem1, context.Resources.GetTextArray(items))
        {
            TypedArray ar = context.Resources.ObtainTypedArray(images);
            this.images = new List<int>();
            for (int i = 0; i < ar.Length(); i++)
            {
                this.images.Add(ar.GetResourceId(i, -1));
            }
            ar.Recycle();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // The base ArrayAdapter inflates or reuses the built-in SimpleListItem1 row and sets
            // its Text1 view to the item string.
            var view = base.GetView(position, convertView, parent);
            var tv = (TextView) view.FindViewById(Android.Resource.Id.Text1);
            ContextCompat.GetDrawable(Context, images[position]);

            // From API 17 the relative variant places the icon at the start side, which follows
            // right-to-left layouts. Older versions use the left-side call.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.JellyBeanMr1)
            {
                tv.SetCompoundDrawablesRelativeWithIntrinsicBounds(ContextCompat.GetDrawable(Context, images[position]), null, null, null);
            }
            else
            {
                // This function has been deprecated, but required for ApiLevel<17.
                tv.SetCompoundDrawablesWithIntrinsicBounds(ContextCompat.GetDrawable(Context, images[position]), null, null, null);
            }

            // 12 dp is converted to pixels for the current screen. At a density of 2.0 that gives
            // 24 pixels between the icon and the text.
            tv.CompoundDrawablePadding =
                (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 12, Context.Resources.DisplayMetrics);
            return view;
        }
    }


    /// <summary>
    /// A plain holder derived from Java.Lang.Object so it can be stored in a View's Tag.
    /// </summary>
    public class MedicijnViewHolder : Java.Lang.Object
    {
        public TextView TxtTitle { get; set; }
        public TextView TxtSubTitle { get; set; }
        public TextView TxtDescription { get; set; }

        public TextView AddNew { get; set; }
    }
    
    /// <summary>
    /// Which of these views exist depends on the inflated layout, so several of them may be null.
    /// The constructor and the OnBind overloads check only some of them.
    /// </summary>
    public class ProductInfoViewHolder : RecyclerView.ViewHolder
    {
        public readonly TextView TxtTitle;
        public readonly TextView txtMedicineCode;
        public readonly TextView TxtSubTitle;
        public readonly TextView TxtDescription;
        public readonly CheckBox CheckBox;
        public readonly ImageView colorTag;

        public readonly LinearLayout LlDriving;
        public readonly TextView TxtDriving;
        public ImageView IvDriving;
        public TextView lblAmount;

        public CheckBox chkMedsTaken;
        public LinearLayout clickablePart;
        public View llDivider;

        /// <summary>
        /// Keeps the row's root view even when clicks are routed to clickablePart, because the
        /// MomentDoses bind fades the whole row through its Alpha.
        /// </summary>
        private View View;

        public ProductInfoViewHolder(View view, EventHandler<int> click = null, EventHandler<int> longClick = null, EventHandler<int> checkBoxClick = null) : base(view)
        {
            View = view;

            llDivider = view.FindViewById(Resource.Id.llDivider);
            txtMedicineCode = view.FindViewById<TextView>(Resource.Id.txtMedicineCode);
            TxtTitle = view.FindViewById<TextView>(Resource.Id.TxtTitle);
            TxtDescription = view.FindViewById<TextView>(Resource.Id.TxtDescription);
            TxtSubTitle = view.FindViewById<TextView>(Resource.Id.TxtSubTitle);
            CheckBox = view.FindViewById<CheckBox>(Resource.Id.CheckBox);
            colorTag = view.FindViewById<ImageView>(Resource.Id.colorTag);

            LlDriving = view.FindViewById<LinearLayout>(Resource.Id.llDriving);
            TxtDriving = view.FindViewById<TextView>(Resource.Id.TxtDriving);
            IvDriving = view.FindViewById<ImageView>(Resource.Id.imgWarning);
            // The warning icon is tinted light blue once at creation and not again on bind.
            if (IvDriving != null)
            {
                view.Context.FilterColorImageView(IvDriving, Resource.Color.light_blue);
            }

            lblAmount = view.FindViewById<TextView>(Resource.Id.lblAmount);
            chkMedsTaken = view.FindViewById<CheckBox>(Resource.Id.chkMedsTaken);
            clickablePart = view.FindViewById<LinearLayout>(Resource.Id.clickablePart);

            // When the layout has a clickablePart, the click and long-click handlers are attached
            // to it instead of the whole row.
            if (clickablePart != null)
            {
                view = clickablePart;
            }

            // The handlers receive AdapterPosition, which is read at tap time, so after inserts or
            // removals they get the row's current position, not the one it was bound at.
            view.Click += (sender, e) => click?.Invoke(this, AdapterPosition);
            view.LongClick += (sender, e) => longClick?.Invoke(this, AdapterPosition);

            if (chkMedsTaken != null && checkBoxClick != null)
            {
                // The checkbox handler is wired only when both the checkbox view and a handler
                // exist.
                chkMedsTaken.Click += (sender, e) => checkBoxClick?.Invoke(this, AdapterPosition);
            }
        }

        public void OnBind(Product product, bool selected = false,
            FlexibleRecyclerViewAdapter.Types type = FlexibleRecyclerViewAdapter.Types.Normal,
            ICollection data = null)
        {

            TxtTitle.Text = product.Title;
            TxtSubTitle.Text = product.SubTitle;
            TxtDescription.Text = product.Medicine.Strength;
            // The description becomes the strength followed by the unit text for amount 0 in
            // parentheses.
            TxtDescription.Text += " (" + product.Medicine.Unit(0) + ")";

            if (CheckBox != null)
            {
                CheckBox.Checked = selected;
            }

            if (product.UserProduct != null && !product.UserProduct.Color.IsNullOrEmpty())
            {
                colorTag.SetBackgroundColor(Color.ParseColor(product.UserProduct.Color));
            }
            else
            {
                // Without a user color the tag is hidden, and this method does not make it visible
                // again in the other branch.
                colorTag.Visibility = ViewStates.Gone;
            }

            SetDrivingAbility(product);
        }

        public void OnBind(UserProduct product, bool selected = false,
            FlexibleRecyclerViewAdapter.Types type = FlexibleRecyclerViewAdapter.Types.Normal,
            ICollection data = null)
        {
            TxtTitle.Text = product.Title;
            TxtSubTitle.Text = product.SubTitle;
            TxtDescription.Text = product.Strength;
            TxtDescription.Text += " (" + product.Unit(0) + ")";


            // In Amount mode, data must be a Dictionary<string, float> keyed by product Id. A cast
            // of any other collection throws here.
            if (type == FlexibleRecyclerViewAdapter.Types.Amount)
            {
                TxtSubTitle.Text += ", " + product.Strength;

                var dic = (Dictionary<string, float>)data;
                if(dic.ContainsKey(product.Id))
                {
                    // The unit is looked up for the stored amount. With an amount of 2 the label
                    // reads "2 " followed by Unit(2), and the taken-checkbox is ticked.
                    lblAmount.Text = dic[product.Id].ToString() + " " + product.Unit(dic[product.Id]);
                    chkMedsTaken.Checked = true;
                }
                else
                {
                    // A product missing from the dictionary shows amount zero and an unticked
                    // checkbox.
                    lblAmount.Text = "0 " + product.Unit(0);
                    chkMedsTaken.Checked = false;
                }
            }

            if (CheckBox != null)
            {
                CheckBox.Checked = selected;
            }

            if (product != null && !product.Color.IsNullOrEmpty())
            {
                colorTag?.SetBackgroundColor(Color.ParseColor(product.Color));
            }
            else
            {
                // Color(255,255,255,0) has zero alpha, so the tag becomes fully transparent while
                // keeping its space.
                colorTag?.SetBackgroundColor(new Color(255, 255, 255, 0));
            }

            // The driving warning is taken from the linked catalogue Product, and it is hidden
            // when there is none.
            if (product.Product != null)
            {
                SetDrivingAbility(product.Product);
            }
            else if (LlDriving != null)
            {
                LlDriving.Visibility = ViewStates.Gone;
            }
        }
        
        public void OnBind(MedicineListObject item, bool selected = false, FlexibleRecyclerViewAdapter.Types type = FlexibleRecyclerViewAdapter.Types.Normal, ICollection data = null)
        {
            TxtTitle.Text = item.Medicine.NameAtIntakeText;
            TxtSubTitle.Text = item.FrequencyText();
            TxtDescription.Text = item.AmountText();
            if (CheckBox != null)
            {
                CheckBox.Checked = selected;
            }

            if (item.Medicine != null && !item.Medicine.Color.IsNullOrEmpty())
            {
                colorTag.SetBackgroundColor(Color.ParseColor(item.Medicine.Color));
            }
            else
            {
                colorTag.SetBackgroundColor(new Color(255,255,255,0));
            }
        }

        public void OnBind(MomentDoses item, bool last = false, bool selected = false,
            FlexibleRecyclerViewAdapter.Types type = FlexibleRecyclerViewAdapter.Types.Normal, ICollection data = null)
        {
            // Loads the related prescription before it is read, so item.Prescription is filled.
            item.LoadChild(MomentDosesTable.Child.Prescription);

            // Without a prescription the row shows "Onbekend", is faded to half opacity, and
            // returns before the divider, code badge and checkbox are touched.
            if (item.Prescription == null)
            {
                TxtTitle.Text = "Onbekend";
                TxtSubTitle.Text = "";
                TxtDescription.Text = "";

                View.Alpha = 0.5f;
                return;
            }

            if (llDivider != null)
            {
                llDivider.Visibility = last ? ViewStates.Gone : ViewStates.Visible;
            }

            // Inactive prescriptions are shown at half opacity and active ones at full opacity,
            // which resets a recycled row faded earlier.
            View.Alpha = item.Prescription.IsActive ? 1f : 0.5f;

            item.Prescription.LoadChild(PrescriptionTable.Child.UserProduct);

            if (item.Prescription.UserProduct is var product && product != null)
            {
                txtMedicineCode.SetMedicineCodeColor(product.Color);
                // The badge shows a one-character substring of the title, taken with
                // UnicodeSafeSubstring, and it is empty for a missing title.
                txtMedicineCode.Text = !product.Title.IsNullOrEmpty() ? product.Title.UnicodeSafeSubstring(0, 1) : "";
                TxtTitle.Text = product.NicknameAdaptedTitle;
                TxtDescription.Text = product.NicknameAdaptedSubTitle;
                // The subtitle joins the prescription title and its schedule text with ", ".
                TxtSubTitle.Text = item.Prescription.GetPrescriptionTitle() + ", " + item.Prescription.GetScheduleString();
                TxtSubTitle.Visibility = ViewStates.Visible;
            }

            if (CheckBox != null)
            {
                CheckBox.Checked = selected;
            }
        }



        private void SetDrivingAbility(Product product)
        {
            // Layouts without the driving section skip all of this.
            if (LlDriving == null) return;

            switch (product.DrivingAbility)
            {
                // -1 hides the section. 0 shows the text without an icon and removes the tap
                // handler. Any other value shows the icon and the light-blue warning and makes the
                // section tappable.
                case -1:
                    LlDriving.Visibility = ViewStates.Gone;
                    break;
                case 0:
                    LlDriving.Visibility = ViewStates.Visible;
                    IvDriving.Visibility = ViewStates.Gone;
                    TxtDriving.SetText(Resource.String.Research_is_still_going_on);
                    LlDriving.Click -= OnDrivingClick;
                    break;
                default:
                    LlDriving.Visibility = ViewStates.Visible;
                    IvDriving.Visibility = ViewStates.Visible;
                    TxtDriving.SetTextColor(ResourceHelper.GetInstance.GetColor(TxtDriving.Context, Resource.Color.light_blue));
                    TxtDriving.SetText(Resource.String.Not_advisable_to_drive_with_this_drug);
                    // Removing before adding keeps exactly one subscription when a recycled holder
                    // is bound again with the same kind of product.
                    LlDriving.Click -= OnDrivingClick;
                    LlDriving.Click += OnDrivingClick;
                    break;
            }
        }

        private void OnDrivingClick(object sender, EventArgs args)
        {
            // Opens a WebActivity with a fixed title and a fixed web address.
            LlDriving.Context.StartActivity(WebActivity.NewIntent(LlDriving.Context, "Rijden zonder invloed", "http://rijdenzonderinvloed.nl"));
        }

        public void OnBind(OrderProduct item)
        {
            // Only the three text fields are set here. The checkbox, color tag and driving section
            // keep whatever a previous bind left.
            TxtTitle.Text = item.Name;
            TxtSubTitle.Text = item.Brand;
            TxtDescription.Text = item.Strength;
        }

    }
}
