/*
 * An Android fragment that edits one lab-result record, chosen by the "id" intent extra that
 * OnAttach reads. With no id it builds the names of result types that may still be added, dropping
 * types already stored except Custom. With an id it lists that record's measurements newest first;
 * a tap opens the instance editor, a long press deletes after confirmation, and the menu adds or
 * saves. The editor reports back through request code 6, after which the record is reloaded and
 * the adapter refreshed. OnAttach must run before OnCreateView, because the view setup branches on
 * the loaded record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.MedicalFile.Activities;
using SelmeTia.Droid.Components.MedicalFile.Adapters;
using SelmeTia.Models.UserDB.PersonalInfo;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace SelmeTia.Droid.Fragments
{
	public class LabMeasurementInputFragment : Fragment
	{
		private String id;
		private PersonalInfoLabResult exLabMeasurement;
		View view;
		Activity activity;
		ListView listView;
		TextView textView;
		List<ResultType> labMeasurementTypesList;
		string[] labMeasurementTypesArray;
		string[] labMeasurementUnitsArray;
		List<LabResult> labMeasurementInstances;
		LabMeasurementInstanceAdapter adapter;
		PersonalInfoLabResult persInfoLR; 

		public LabMeasurementInputFragment()
		{
		}

		public override void OnAttach(Activity _activity)
		{
			base.OnAttach(_activity);
			activity = _activity;
			id = activity.Intent.GetStringExtra("id");
			// A null record means new-entry mode; PopulateListView, ItemClick, AddNewClick and
			// SaveLabMeasurement all dereference it, so they rely on edit mode.
			exLabMeasurement = (id == null) ? null : PersonalInfoLabResult.Get(id);
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			view = inflater.Inflate(Resource.Layout.fragment_lab_measurement_input, container, false);
			SetHasOptionsMenu(true);
			listView = view.FindViewById<ListView>(Resource.Id.listView);
			textView = view.FindViewById<TextView>(Resource.Id.nothingFound);

			if (exLabMeasurement == null)
			{
				var tempValues = System.Enum.GetValues(typeof(ResultType));
				labMeasurementTypesList = new List<ResultType>();
				foreach (ResultType value in tempValues)
				{
					labMeasurementTypesList.Add(value);
				}

				// This check runs before the filtering below, so it reflects whether the enum has
				// any values at all, not how many remain.
				if (!labMeasurementTypesList.Any())
				{
					textView.Visibility = ViewStates.Visible;
				}
				else
				{
					textView.Visibility = ViewStates.Gone;
				}

				// Indices are collected in ascending order, and each removal shifts later items
				// one place left, so j minus the count already removed finds the item. Example:
				// removing indices 1 and 3 from [A,B,C,D,E] gives [A,C,D,E], then 3-1=2 removes D.
				List<int> indexToBeRemoved = new List<int>();
				foreach (ResultType type in labMeasurementTypesList)
				{
					if (AlreadyUsed(type))
					{
						int index = labMeasurementTypesList.IndexOf(type);
						indexToBeRemoved.Add(index);
					}
				}
				int i = 0;
				int ind = 0;
				foreach (int j in indexToBeRemoved)
				{
					ind = j - i;
					if ((ind >= 0 && ind < labMeasurementTypesList.Count))
					{
						labMeasurementTypesList.RemoveAt(ind);
					}
					i++;
				}

				labMeasurementTypesArray = new string[labMeasurementTypesList.Count];
				for (int k = 0; k < labMeasurementTypesList.Count; k++)
				{
					labMeasurementTypesArray[k] = PersonalInfoLabResult.TypeToName(labMeasurementTypesList[k]);
				}
			}
			else
			{
				// In edit mode the only entry is the record's own name, or a fixed label when Name
				// is null.
				labMeasurementTypesArray = new string[1];
				if (exLabMeasurement.Name == null)
				{
					labMeasurementTypesArray[0] = "Eigen invoer";
				}
				else
				{
					labMeasurementTypesArray[0] = exLabMeasurement.Name;
				}
			}

			var dropDownList = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem, labMeasurementTypesArray);
			dropDownList.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

			if (exLabMeasurement != null)
			{
				labMeasurementInstances = GetSortedLabMeasurementInstances();
				if (!labMeasurementInstances.Any())
				{
					textView.Visibility = ViewStates.Visible;
				}
				else
				{
					textView.Visibility = ViewStates.Gone;
				}
				PopulateListView();
			}

			return view;
		}

		public void PopulateListView()
		{
			// Each call attaches the click handlers again; OnCreateView calls this once, in edit
			// mode.
			adapter = new LabMeasurementInstanceAdapter(labMeasurementInstances, Activity, exLabMeasurement.Unit);
			listView.Adapter = adapter;
			listView.ItemClick += ItemClick;
			listView.ItemLongClick += ItemLongClick;
		}

		private void ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			Intent intent = new Intent(Activity, typeof (LabMeasurementInstanceInputActivity));
			// The extra is the position in the date-descending list, not a stored identifier.
			intent.PutExtra("instance_id", e.Position);
			intent.PutExtra("id", exLabMeasurement.Id);
			// Started through the host activity, while AddNewClick starts through the fragment;
			// both use request code 6, which OnActivityResult handles.
			Activity.StartActivityForResult(intent, 6);
		}

		private void ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
		{
			LabResult instance = labMeasurementInstances.ElementAt(e.Position);

			AlertDialog.Builder alert = new AlertDialog.Builder(listView.Context);
			alert.SetTitle(GetString(Resource.String.delete) + " " + instance.Date.ToString("dd-MM-yyyy"));
			alert.SetMessage(GetString(Resource.String.delete_entity_confirm_question));
			alert.SetCancelable(true);
			alert.SetPositiveButton(Resource.String.delete_positive_button,
				(senderAlert, args) =>
				{
					// The position indexes the sorted list, and that shortened list becomes the
					// record's Results before saving.
					labMeasurementInstances.RemoveAt(e.Position);
					exLabMeasurement.Results = labMeasurementInstances;
					exLabMeasurement.Save();

					// This only shows the empty message; it is never hidden here, since a deletion
					// cannot make the list non-empty.
					if (!exLabMeasurement.Results.Any())
					{
						textView.Visibility = ViewStates.Visible;
					}

					labMeasurementInstances.Clear();
					// The list is rebuilt from the saved record so that it stays sorted newest
					// first.
					labMeasurementInstances = GetSortedLabMeasurementInstances();
					adapter.UpdateModel(labMeasurementInstances);
				});
			alert.SetNegativeButton(Activity.GetString(Resource.String.delete_negative_button),
				(senderAlert, args) =>
				{
					//do nothing
				});

			alert.Create().Show();
		}

		public bool AlreadyUsed(ResultType type)
		{
			// Custom is never reported as used, so any number of custom records can exist.
			if (type == ResultType.Custom)
				return false;

			// The enum values are compared as ints across every stored lab-result record.
			if (PersonalInfoLabResult.Where(lm => (int)lm.ResultType == (int)type).Any())
			{
				return true;
			}

			return false;
		}

		public void AddNewClick()
		{
			Intent intent = new Intent(Activity, typeof(LabMeasurementInstanceInputActivity));
			intent.PutExtra("id", exLabMeasurement.Id);
			this.StartActivityForResult(intent, 6);
		}

		public void SaveLabMeasurement()
		{
			persInfoLR = exLabMeasurement;
			string[] customMeasurementTypesArray = Resources.GetStringArray(Resource.Array.LabMeasurementCustomTypeArray);
			// A Custom record with an empty CustomName is refused with a dialog, and nothing is
			// saved or closed.
			if (persInfoLR.ResultType == ResultType.Custom && persInfoLR.CustomName.Length == 0)
			{
				new global::Android.App.AlertDialog.Builder(Activity)
					.SetTitle(Resource.String.InputProblemCustom)
					.SetMessage(Resource.String.PleaseFillCustom)
					.SetPositiveButton(Resource.String.ok, (sender, args) =>
					{
						return;
					})
					.Create()
					.Show();
				return;
			}

			persInfoLR.Save();

			// After a successful save the host activity receives Ok and closes.
			activity.SetResult(Result.Ok);
			activity.Finish();
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
			// The add/save menu is only offered when an existing record is being edited.
			if (exLabMeasurement == null)
			{
				menu.Clear();
				inflater.Inflate(Resource.Menu.menu_lab_measurement_input, menu);
			}
			else
			{
				menu.Clear();
				inflater.Inflate(Resource.Menu.menu_lab_measurement_add_save_single, menu);
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			Logger.Log(Resources.GetResourceName(item.ItemId));
			switch (item.ItemId)
			{
				case Resource.Id.action_save:
					SaveLabMeasurement();
					return true;
				case Resource.Id.action_add:
					AddNewClick();
					return true;
			}
			// Any other menu item also closes the host activity with Ok before the base handling
			// runs.
			activity.SetResult(Result.Ok);
			activity.Finish();
			return base.OnOptionsItemSelected(item);
		}

		public List<LabResult> GetSortedLabMeasurementInstances()
		{
			// The positions used by ItemClick and ItemLongClick refer to this newest-first order.
			return exLabMeasurement.Results.OrderByDescending(m => m.Date).ToList();
		}

		public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			if (requestCode == 6)
			{
				// Without an id the current object is kept; otherwise the record is reloaded to
				// pick up the editor's changes.
				exLabMeasurement = (id == null) ? exLabMeasurement : PersonalInfoLabResult.Get(id);

				// This assumes edit mode, where OnCreateView created the list and PopulateListView
				// created the adapter.
				labMeasurementInstances.Clear();
				labMeasurementInstances = GetSortedLabMeasurementInstances();
				if (!labMeasurementInstances.Any())
				{
					textView.Visibility = ViewStates.Visible;
				}
				else
				{
					textView.Visibility = ViewStates.Gone;
				}
				adapter.UpdateModel(labMeasurementInstances);
			}
			base.OnActivityResult(requestCode, resultCode, data);
		}
	}
}
