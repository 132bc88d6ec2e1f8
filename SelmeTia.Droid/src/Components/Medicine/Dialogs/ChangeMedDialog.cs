/*
 * Shows an edit form for a stored user product, prefilled with its name, strength and brand.
 * Saving writes the fields back to the product, persists it and calls the callback with the
 * caller's dictionary plus an "action" entry of EDIT. The product and callback live only in fields
 * set by the parameterized constructor, so a rebuilt fragment without them dismisses itself.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB;
using Java.Util;
using static Android.Widget.RelativeLayout;

namespace SelmeTia.Droid.Components.Medicine.Dialogs
{
    public class ChangeMedDialog : DialogFragment
    {
        /// <summary>
        /// Values stored under the "action" key of the callback dictionary.
        /// </summary>
        public enum ReturnType
        {
            EDIT, DELETE
        }

        private EditText txtTitle;
        private EditText txtStrength;
        private EditText txtManufacturer;
        
        private Action<Dictionary<string, Object>> callback;
        /// <summary>
        /// Echoed back to the callback; the constructor substitutes an empty dictionary when the
        /// caller passes null.
        /// </summary>
        private Dictionary<string, Object> callbackData; 

        private UserProduct initialProduct;

        /// <summary>
        /// Leaves initialProduct null, which OnCreateDialog answers by dismissing the fragment.
        /// </summary>
        public ChangeMedDialog()
        {
        }

        public ChangeMedDialog(UserProduct initial, Action<Dictionary<string, Object>> action, Dictionary<string, Object> dictionary = null)
        {
            callback = action;

            if (dictionary != null)
            {
                callbackData = dictionary;
            }
            else
            {
                callbackData = new Dictionary<string, Object>();
            }
           
            initialProduct = initial;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            // Retaining the instance keeps the product and callback fields across configuration
            // changes such as rotation.
            RetainInstance = true;
            base.OnCreate(savedInstanceState);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // With no product to edit, the fragment dismisses itself and still returns a base
            // dialog, because the method must return one.
            if (initialProduct == null)
            {
                DismissAllowingStateLoss();
                return base.OnCreateDialog(savedInstanceState);
            }

            // Use the Builder class for convenient dialog construction
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(Activity);
            builder.SetTitle(Resource.String.enter_name);

            var view = Activity.LayoutInflater.Inflate(Resource.Layout.activity_edit_medicine, null);
            txtTitle = view.FindViewById<EditText>(Resource.Id.medicine_title);
            txtStrength = view.FindViewById<EditText>(Resource.Id.medicine_pieces);
            txtManufacturer = view.FindViewById<EditText>(Resource.Id.medicine_manufacturer);


            txtTitle.Text = initialProduct.OwnName;
            txtStrength.Text = initialProduct.OwnStrength;
            txtManufacturer.Text = initialProduct.OwnBrand;
            builder.SetView(view);

            builder.SetPositiveButton(Resource.String.save, (senderAlert, args) => 
            { 
                initialProduct.OwnName = txtTitle.Text;
                initialProduct.OwnStrength = txtStrength.Text;
                initialProduct.OwnBrand = txtManufacturer.Text;
                // The product is saved before the callback runs, so the caller sees the persisted
                // values.
                initialProduct.Save();

                this.callbackData.Add("action", ReturnType.EDIT);
                this.callback(this.callbackData); 
            });
            builder.SetNegativeButton(Resource.String.cancel, (senderAlert, args) => { });
            // Create the Dialog here
            return builder.Create();
        }
    }
}
