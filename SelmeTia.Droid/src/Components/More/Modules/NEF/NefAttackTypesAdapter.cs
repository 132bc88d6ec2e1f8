/*
 * Lists the attack types a user can pick for one main type, marking the currently selected one
 * with a check. For Partial and General the rows are the values of the matching enum. For Custom,
 * row 0 is an "add custom type" entry and the user's stored types follow it. A tap passes the main
 * type plus the chosen enum value or custom string to OnItemClick. A long press on a stored custom
 * type asks for confirmation, then removes the type, updates the list and saves the shortened list
 * through PersonalInfo.
 */
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB;
using System;
using System.Collections.Generic;

namespace SelmeTia.Droid.Components.More.Modules.NEF
{
    public class NefAttackTypesAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Only the argument that matches mainType carries the choice; the other enum is its
        /// default value and customType is null. For Custom, a null customType means the add row
        /// was tapped.
        /// </summary>
        public delegate void OnTypeClick(NEF_Attack_MainType mainType, NEF_Attack_GeneralType generalType, NEF_Attack_PartialType partialType, string customType);

        #region Fields

        private NEF_Attack_MainType _type;

        private Context _context;

        /// <summary>
        /// Compared with Equals against each row's displayed title to decide which row shows the
        /// check mark.
        /// </summary>
        private string _selected; 

        /// <summary>
        /// Filled only when the main type is Custom; it stays null for Partial and General.
        /// </summary>
        private List<String> customTypes;

        public OnTypeClick OnItemClick;

        #endregion

        #region Constructor

        public NefAttackTypesAdapter(Context context, NEF_Attack_MainType type, string selected, OnTypeClick onclick)
        {
            _context = context;
            _type = type;
            _selected = selected;

            if (type == NEF_Attack_MainType.Custom)
            {
                customTypes = SelmeTia.Models.UserDB.PersonalInfo.PersonalInfo.Instance.NEF_Attack_UserTypes;
            }

            OnItemClick = onclick;
        }

        #endregion

        #region RecyclerView.Adapter

        public override int ItemCount
        {
            get
            {
                // Partial and General give one row per enum value. Custom gives one row per stored
                // type plus the leading add row, so 3 stored types give 4 rows.
                switch (_type)
                {
                    case NEF_Attack_MainType.Partial:

                        return Enum.GetValues(typeof(NEF_Attack_PartialType)).Length;
                    case NEF_Attack_MainType.General:

                        return Enum.GetValues(typeof(NEF_Attack_GeneralType)).Length;
                    case NEF_Attack_MainType.Custom:
                    default:

                        return customTypes.Count + 1;
                }

            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new AttackTypeViewHolder(
                LayoutInflater.From(parent.Context).Inflate(
                    Resource.Layout.nef_attack_type_item, parent, false),
                OnClick,
                DeleteItem);
        }

        /// <summary>
        /// Both enum locals start at their default value, 0, and are only overwritten for their own
        /// main type. This way the callback always gets a value for each argument.
        /// </summary>
        private void OnClick(object sender, int position)
        {
            if (OnItemClick != null)
            {
                NEF_Attack_GeneralType generalType = new NEF_Attack_GeneralType();
                NEF_Attack_PartialType partialType = new NEF_Attack_PartialType();
                string customType = null;

                // The position is offset by one because row 0 is the add row: row 2 maps to
                // customTypes[1].
                if (_type == NEF_Attack_MainType.Custom && position > 0)
                {
                    customType = customTypes[position - 1];
                }

                if (_type == NEF_Attack_MainType.General)
                {
                    // Enum.GetValues returns values sorted by their numeric value, so row n picks
                    // the nth smallest value. OnBindViewHolder instead casts the row index
                    // directly, so the two agree only when the enum's values run 0, 1, 2 and so on
                    // without gaps.
                    generalType = (NEF_Attack_GeneralType)Enum.GetValues(typeof(NEF_Attack_GeneralType)).GetValue(position);
                }

                if (_type == NEF_Attack_MainType.Partial)
                {
                    partialType = (NEF_Attack_PartialType)Enum.GetValues(typeof(NEF_Attack_PartialType)).GetValue(position);
                }

                OnItemClick.Invoke(_type, generalType, partialType, customType);
            }
        }

        private void DeleteItem(int position)
        {
            // Only stored custom types can be deleted; the add row and the enum-based lists ignore
            // long presses.
            if (_type != NEF_Attack_MainType.Custom || position <= 0) { return; }

            new Android.App.AlertDialog.Builder(_context)
                .SetTitle(Resource.String.nef_deleteTitle)
                .SetMessage(Resource.String.nef_deleteMessage)
                .SetPositiveButton(Resource.String.cuff_action_yes, (sender, args) =>
                {
                    // The position captured at long-press time is turned into a list index by
                    // subtracting the add row. NotifyItemRemoved is then told the adapter position
                    // itself.
                    customTypes.RemoveAt(position - 1);
                    SelmeTia.Models.UserDB.PersonalInfo.PersonalInfo personalInfo = SelmeTia.Models.UserDB.PersonalInfo.PersonalInfo.GetObject();

                    NotifyItemRemoved(position);

                    // The shortened list is assigned to the PersonalInfo obtained from GetObject
                    // and saved, so the deletion persists.
                    personalInfo.NEF_Attack_UserTypes = customTypes;
                    personalInfo.Save();            

                })
                .SetNegativeButton(Resource.String.cuff_action_no, (sender, args) =>
                {
                    // Nothing was removed; every row is rebound.
                    NotifyDataSetChanged();
                })
                .SetCancelable(false)
                .Create()
                .Show();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is AttackTypeViewHolder)
            {
                var viewHolder = holder as AttackTypeViewHolder;

                // Row 0 always shows the localized add-type text and is never marked as selected.
                if (_type == NEF_Attack_MainType.Custom)
                {
                    if (position > 0)
                    {
                        viewHolder.OnBind(customTypes[position - 1], customTypes[position - 1].Equals(_selected));
                    }
                    else
                    {
                        viewHolder.OnBind(_context.GetString(Resource.String.nef_addCustomType), false);
                    }
                }

                if(_type == NEF_Attack_MainType.General)
                {
                    // The row index is cast to the enum and turned into a display name; 0 fills
                    // the enum argument that does not apply to this main type.
                    string type = TimeLineEntryNEF_Attack.GetTypeName(_type, 0, (NEF_Attack_GeneralType)position);
                    viewHolder.OnBind(type, type.Equals(_selected));
                }

                if (_type == NEF_Attack_MainType.Partial)
                {
                    string type = TimeLineEntryNEF_Attack.GetTypeName(_type, (NEF_Attack_PartialType)position, 0);
                    viewHolder.OnBind(type, type.Equals(_selected));
                }
            }
        }

        #endregion

        #region Inner Classes

        class AttackTypeViewHolder : RecyclerView.ViewHolder
        {
            #region Components

            private TextView txtTitle;
            private ImageView imgCheck;

            #endregion

            #region Constructor

            /// <summary>
            /// Wires only the tap; the tap lambda reads AdapterPosition when the event fires.
            /// </summary>
            public AttackTypeViewHolder(View itemView, EventHandler<int> OnClick) : base(itemView)
            {
                txtTitle = itemView.FindViewById<TextView>(Resource.Id.txt_nef_attackType_title);
                imgCheck = itemView.FindViewById<ImageView>(Resource.Id.imgNefAttackTypeCheck);

                itemView.Click += (sender, args) => OnClick(sender, AdapterPosition);
            }

            /// <summary>
            /// Chains to the tap-only constructor and adds a long-press handler; OnCreateViewHolder
            /// uses this overload for every row.
            /// </summary>
            public AttackTypeViewHolder(View itemView, EventHandler<int> OnClick, Action<int> onLongClick) : this(itemView, OnClick)
            {
                itemView.LongClick += (sender, args) => onLongClick(AdapterPosition);
            }

            #endregion

            public void OnBind(string title, bool selected)
            {
                txtTitle.Text = title;
                // Gone hides the check mark without reserving its space.
                imgCheck.Visibility = selected ? ViewStates.Visible : ViewStates.Gone;
            }
        } 

        #endregion
    }
}
