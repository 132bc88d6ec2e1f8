/*
 * Shows every stored audio media record in a list where the user can record new clips, play, pause
 * and seek existing ones, and tick which ones to keep, then returns the ticked IDs to the calling
 * activity. The adapter's last row works as the record control, and taps on earlier rows drive
 * playback through one shared MediaPlayer. One MediaRecorder and the static App fields hold the
 * recording in progress. Two one-second timers fire on background threads and push time text back
 * through RunOnUiThread. Selection lives in a Hashtable of media IDs that is seeded from the
 * launching intent, toggled by checkboxes and turned into the result by the save menu item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.IO;
using SelmeTia.Api;
using SelmeTia.Droid.Components.MedicalFile.Diary.Adapters;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;
using Xamarin.Essentials;


namespace SelmeTia.Droid.Components.MedicalFile.Diary.Fragments
{
    /// <summary>
    /// Diese Klasse ist Teil von Diary.
    /// 
    /// Der Datenbindung der Datenbank mit dem Formular wird in einem RecyclerView gebunden.
    /// 
    /// Diese Klasse enthält Listener für Buttons wie Stop und Play
    /// Diese werden Dynamisch hinzugefügt oder entfernt wenn man eine neue Datenbindung im RecyclerView erstellt.
    /// 
    /// Ein Löschen-Button kommt auch dynamisch rein abhängig von der Konfiguration der App.
    /// </summary>
    public class DiaryEntryAudioInputFragment
        : Android.App.Fragment, MediaPlayer.IOnCompletionListener, SeekBar.IOnSeekBarChangeListener
    {
        
        /// <summary>
        /// ID read from the "diary_entry_id" extra; it is replaced by the loaded entry's Id when
        /// the lookup succeeds and kept as read when the lookup throws.
        /// </summary>
        private string entryID;
        /// <summary>
        /// Null when the intent has no entry ID or when the lookup threw.
        /// </summary>
        private TimeLineEntry entry;

        /// <summary>
        /// Anchor view for every Snackbar this fragment shows.
        /// </summary>
        private View baseView;
        
        private View view;
        private RecyclerView RecyclerView;

        /// <summary>
        /// Views of the record row, looked up on each click of that row; RecordAudio and both stop
        /// branches write to them, so a record-row click must set them before any recording starts.
        /// </summary>
        private ImageView rvIVRecordStupButton;
        private TextView rvTVRecordingPanel;
        private TextView rvTVTimeElapsed;

        /// <summary>
        /// Views of the row whose playback was last started; the seek-bar timer, the completion
        /// reset and OnProgressChanged write only to these, so after switching rows the earlier
        /// row's controls stop updating.
        /// </summary>
        private TextView rvTVAudioPlayProgress;
        private ImageView rvIVPlayStopButton;
        private SeekBar rvSBAudioPlayProgress;

        /// <summary>
        /// Every media record of type Audio; adapter positions below the last one index straight
        /// into this list.
        /// </summary>
        List<TimeLineEntryMedia> audioList;
        string[] oriAudioIDArray;
        /// <summary>
        /// Set of selected media IDs: the keys are IDs and every value is true, so only the
        /// presence of a key means checked. The same instance is handed to the adapter.
        /// </summary>
        public Hashtable entryAudioItemsTable;

        private AudioRecyclerAdapter adapter;

        /// <summary>
        /// The recording and playback flags together pick the branch taken in RecordStopButtonClick
        /// and PlayStopButtonClick.
        /// </summary>
        private bool isRecording = false;
        private bool isPlaying = false;
        /// <summary>
        /// Set only when the item being played is tapped again; the next tap on any row clears it
        /// and rebuilds the player rather than resuming the paused one.
        /// </summary>
        private bool playerIsPaused = false;
        /// <summary>
        /// True from a permission request until the next OnResume, so OnPause skips releasing the
        /// player and recorder while the system permission dialog covers the fragment.
        /// </summary>
        private bool isRequestingPermission = false;

        /// <summary>
        /// Counts recording seconds; it is created anew for each recording in RecordAudio.
        /// </summary>
        private System.Timers.Timer audioTimer;
        /// <summary>
        /// Counts playback seconds; it is created in OnResume and started and stopped by
        /// PlayStopButtonClick.
        /// </summary>
        private System.Timers.Timer sbTimer;

        /// <summary>
        /// Whole seconds recorded so far, shown in the record row.
        /// </summary>
        private int elapsedTime = 0;
        /// <summary>
        /// Whole seconds of the playback position; the seek-bar timer adds one per tick, and
        /// seeking sets it to the seek target in seconds, truncated.
        /// </summary>
        private int elapsedPlayingTime = 0;
        /// <summary>
        /// Seek-bar percentage from 0 to 100, written by the timer and by user seeks.
        /// </summary>
        private int progress = 0;

        /// <summary>
        /// ID of the item last loaded into the player; it is not cleared on pause or completion, so
        /// it means "last loaded" rather than "playing now".
        /// </summary>
        private string mediaIDCurrentlyPlaying;

        MediaRecorder audioRecorder;
        MediaPlayer audioPlayer;

        private readonly string[] permissionReadWrite = {
        Android.Manifest.Permission.ReadExternalStorage,
        Android.Manifest.Permission.WriteExternalStorage };

        /// <summary>
        /// Requested together under ASK_PERMISSION_RECORD_AUDIO; the grant results come back in
        /// this order, with the microphone at 0, read at 1 and write at 2.
        /// </summary>
        private readonly string[] permissionRecordAudioReadWrite = {
        Android.Manifest.Permission.RecordAudio,
        Android.Manifest.Permission.ReadExternalStorage,
        Android.Manifest.Permission.WriteExternalStorage};

        const string permissionRead = Android.Manifest.Permission.ReadExternalStorage;
        const string permissionWrite = Android.Manifest.Permission.WriteExternalStorage;
        const string permissionRecordAudio = Android.Manifest.Permission.RecordAudio;

        /// <summary>
        /// Request codes passed to RequestPermissions and matched in OnRequestPermissionsResult.
        /// </summary>
        public const int ASK_PERMISSION_RECORD_AUDIO = 0;
        public const int ASK_PERMISSION_STORAGE = 1;
        public const int ASK_PERMISSION_STORAGE_READ = 2;
        public const int REQUEST_AUDIO_RECORDING = 0;
        public const int SELECT_FILE = 1;

        /// <summary>
        /// Static holder for the recording directory and the most recent recording file; being
        /// static, it is shared by every instance of the fragment.
        /// </summary>
        public static class App
        {
            /// <summary>
            /// Set when a recording starts and read when it is saved or discarded;
            /// DisposeUserRecording sets it to null.
            /// </summary>
            public static Java.IO.File _file;
            public static Java.IO.File _dir;
        }


        public override void OnAttach(Context _context)
        {
            base.OnAttach(_context);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.fragment_diary_entry_audio_input, container, false);
            baseView = view.FindViewById(Resource.Id.diary_entry_constraint_view);
            // The activity intent is read directly, so this fragment depends on being hosted by an
            // activity launched with these extras.
            entryID = Activity.Intent.GetStringExtra("diary_entry_id");
            if (entryID != null)
            {
                try
                {
                    entry = TimeLineEntry.Get(entryID);
                    entryID = entry.Id;
                }
                catch (Exception ex)
                {
                    CrashReporting.Instance.Report(Activity, ex);
                    entry = null;
                }
            }

            //Läd Audiodateien, wird verwendet um gesetze Audiodateien anzuzeigen  
            audioList = TimeLineEntryMedia.Where(tmem => (int)tmem.TimeLineEntryMediaType == (int)TimeLineEntryMediaType.Audio).ToList();
            // GetStringArrayExtra gives null when the extra is absent, and then no item starts
            // checked.
            oriAudioIDArray = GetAudioIDsFromIntent();

            //Hashtable die als Lookuptable verwendet wird in Verwendung mit den Checkboxen
            entryAudioItemsTable = new Hashtable();

            //Falls bereits Audiodateien gesetzt sind, werden diese in die Hashtable geläd
            if (oriAudioIDArray != null)
                ProcessAudio(oriAudioIDArray);

            // PopulateRecyclerView needs this view, audioList and the ID table to be set first.
            RecyclerView = view.FindViewById<RecyclerView>(Resource.Id.rv_audio_input);

            PopulateRecyclerView();

            //MediaRecorder und MediaPlayer werden vor dem Onresume bzw. OnCreateView initialisiert
            audioRecorder = new MediaRecorder();
            // OnResume and RecordAudio replace these instances again before they are used.
            audioPlayer = new MediaPlayer();

            SetHasOptionsMenu(true);

            // The delete control stays visible only when the current API username passes
            // IsValidEmail.
            if(!Statics.IsValidEmail(MedApi.Username))
                view.FindViewById(Resource.Id.diary_delete_entry_audio_button).Visibility = ViewStates.Gone;

            return view;
        }

        /// <summary>
        /// Beim öffnen dieser Fragmentklasse muss man auf Permissions reagieren damit man gleich im 
        /// OnResume einen neuen MediaPlayer erstellt und das RecyclerView, das die Änderungen im OnPause 
        /// zu recyceln gejagt hat, für die Unbenutzung oder den Rest der Komponeten der App.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            // Resuming ends any pending permission request, so the next OnPause releases resources
            // normally.
            isRequestingPermission = false;
            // The player is always rebuilt here because OnPause may have released it and set it to
            // null.
            audioPlayer?.Release();
            audioPlayer = new MediaPlayer();

            PopulateRecyclerView();

            //Die SeekBar muss die Information der Dauer in Millisekunden aufarbeiten und anzeigen
            //Dazu ist ein Timer vorgesehen um alle Sekunden aufgerufen zu werden und das anzuzeigen.
            sbTimer = new System.Timers.Timer(1000);
            // Example tick: at 30 counted seconds with a duration of 120000 ms, the factor is
            // 30*1000/120000 = 0.25, times 100 gives 25 percent. Math.Min caps the value at 100
            // once the counted seconds reach the duration.
            sbTimer.Elapsed += (sender, e) =>
            {
                elapsedPlayingTime++;

                TimeSpan t = TimeSpan.FromSeconds(elapsedPlayingTime);
                string strTimeProgress = $"{t.ToString(@"mm\:ss")}";

                //Berechnung der Progressbar.
                float sec = elapsedPlayingTime;
                float dur = audioPlayer.Duration;
                float factor = sec * 1000 / dur;

                factor *= 100;

                progress = (int)factor;
                progress = Math.Min(progress, 100);

                Logger.Log("progress: " + factor);

                // The text is computed on the timer thread, and both views are then set on the UI
                // thread, because Android views may only be changed there.
                string timeProgress = GetCurrentTimeProgress();
                Activity.RunOnUiThread(() =>
                {
                    rvTVAudioPlayProgress.Text = timeProgress;
                    rvSBAudioPlayProgress.Progress = progress;
                });
            };
        }

        /// <summary>
        /// Returns the last-played row to idle. Because the progress is set back to 0, the next
        /// play of that row prepares the file and seeks to 0, so it starts from the beginning.
        /// </summary>
        private void ResetCurrentRecyclerItemAudioPlayer()
        {
            sbTimer.Stop();
            elapsedPlayingTime = 0;

            isPlaying = false;
            playerIsPaused = false;

            Activity.RunOnUiThread(() =>
            {
                rvSBAudioPlayProgress.Progress = 0;
                rvIVPlayStopButton.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.play_outline));
                rvTVAudioPlayProgress.Text = GetString(Resource.String.EmptyProgress);
                rvTVAudioPlayProgress.Visibility = ViewStates.Invisible;
            });
        }


        /// <summary>
        /// OnPause wird aufgerufen um Speicherleichen zu vermeiden und die Mediaaufnahme zu speichern.
        /// Ein neuerliches öffnen der Fragmentklasse nach einem OnPause() muss Ressouurensparend
        /// neue Objekte der Mediayklasse(en) erstellen.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();

            // While a permission dialog is up, the player, recorder and timers are left running so
            // the flow can continue after the answer.
            if (!isRequestingPermission)
            {
                if (sbTimer != null)
                    sbTimer.Stop();
                isPlaying = false;

                // Player and recorder are released and nulled; OnResume creates a new player, and
                // RecordAudio creates a new recorder before it records.
                if (audioPlayer != null)
                {
                    audioPlayer.Release();
                    audioPlayer.Dispose();
                    audioPlayer = null;
                }

                if (audioRecorder != null)
                {
                    // A recording cut off here keeps its file in App._file, but no save dialog is
                    // shown for it.
                    if (audioTimer != null)
                        audioTimer.Stop();

                    elapsedTime = 0;
                    isRecording = false;
                    audioRecorder.Release();
                    audioRecorder.Dispose();
                    audioRecorder = null;
                }
            }
        }


        /// <summary>
        /// Diese Methode erstellt eine neue "Datenbindung" bzw. aktualisiert das RecyclerView neu.
        /// </summary>
        public void PopulateRecyclerView()
        {
            // A new adapter is built on each call from the current list and ID table, so OnResume
            // picks up any changes.
            RecyclerView.SetLayoutManager(new LinearLayoutManager(Activity));

            adapter = new AudioRecyclerAdapter(Activity, audioList, entryAudioItemsTable);
            RecyclerView.SetAdapter(adapter);

            RecyclerView.AddItemDecoration(new SelmeTia.Droid.Helpers.DividerItemDecoration(Activity, 1));
            // ItemClick is assigned while the other two are added with +=; on the fresh adapter
            // each of them ends up with one handler.
            adapter.ItemClick = new EventHandler<int>(RecyclerViewItemClick);
            adapter.ItemNewClick += RecyclerViewItemNewClick;
            adapter.ItemCheckBoxClick += RecyclerViewItemCheckBoxClick;
        }



        private void RecyclerViewItemNewClick(object recyclerItemView, int i)
        {
            // Only the last adapter position, the record row, starts or stops a recording.
            if (i == (adapter.ItemCount - 1))
            {
                RecordStopButtonClick(recyclerItemView);
            }
        }

        private void RecyclerViewItemClick(object recyclerItemView, int i)
        {
            // Positions below the last one are audio items and start, pause or switch playback.
            if (i < (adapter.ItemCount - 1))
            {
                PlayStopButtonClick(recyclerItemView, i);
            }
        }

        private void RecyclerViewItemCheckBoxClick(object recyclerItemView, int i)
        {
            Logger.Log("checkbox geclickt");
            // The position indexes audioList directly, which matches because the record row sits
            // after every item.
            TimeLineEntryMedia mediaItem = audioList[i];

            // Toggle: a present ID is removed (unchecked), and an absent one is added (checked).
            if (entryAudioItemsTable.ContainsKey(mediaItem.Id))
            {
                entryAudioItemsTable.Remove(mediaItem.Id);
            }
            else
            {
                entryAudioItemsTable.Add(mediaItem.Id, true);
            }
        }

        /// <summary>
        /// Asks for confirmation first; DeleteAudioItem runs only for the positive button, and
        /// cancel does nothing.
        /// </summary>
        private void RecyclerViewItemLongClick(object sender, int i)
        {
            audioList.ElementAt(i);

            Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(Activity);

            alert.SetTitle(GetString(Resource.String.general_question));
            alert.SetMessage(GetString(Resource.String.delete_audio_item));
            alert.SetCancelable(true);

            alert.SetPositiveButton(Resource.String.general_delete, (a, b) =>
            {
                DeleteAudioItem(i);
            });

            alert.SetNegativeButton(Activity.GetString(Resource.String.general_cancel), (a, b) =>
            {
                // User dont wanna be delete audio item
            });
            alert.Create().Show();

        }

        public void DeleteItemFromEntry(int pos)
        {
        }

        /// <summary>
        /// Diese Methode wird zum Löschen per eines Buttons aufgerufen.
        /// </summary>
        /// <param name="pos"></param>
        public void DeleteAudioItem(int pos)
        {
            // Removes the item's file, its database record, its list entry and the adapter row, in
            // that order; if the file step throws, the method returns before anything else is
            // removed.
            Java.IO.File file;
            TimeLineEntryMedia item;

            try
            {
                item = audioList[pos];
            }
            catch (IndexOutOfRangeException e)
            {
                CrashReporting.Instance.Report(Activity, e);
                return;
            }

            try
            {
                file = new Java.IO.File(item.FileName);
                if (file.Exists())
                {
                    // Deleting the file runs on a background task; the record and list removal
                    // below don't wait for it to finish.
                    Task.Run(() =>
                    {
                        file.Delete();
                    });
                }
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Activity, e, new Dictionary<string, string> { { "The audiofile does not exist","DiaryEntryAudioInputFragment"} });
                return;
            }

            // Reached only when looking up and deleting the file did not throw.
            item.Delete();

            try
            {
                audioList.RemoveAt(pos);
            }
            catch (IndexOutOfRangeException e)
            {
                CrashReporting.Instance.Report(Activity, e);
                return;
            }

            // The adapter gets the shortened list together with the current ID table.
            adapter.UpdateModel(audioList, this.entryAudioItemsTable);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            // Clearing first leaves only this fragment's toolbar items in the menu.
            menu.Clear();
            inflater.Inflate(Resource.Menu.new_entry_audio_input_toolbar, menu);
        }

        /// <summary>
        /// Diese Methode ist für den Record-Button im RecyclerView dynamisch zuständig.
        /// Man merkt Derzeit nicht ob die AudioFile aufgenommen wurde
        /// </summary>
        /// <param name="riView"></param>
        private void RecordStopButtonClick(object riView)
        {
            // The row view comes from the adapter event; when it is missing, the event is reported
            // and nothing changes.
            View view = riView as View;
            if (view == null)
            {
                CrashReporting.Instance.Report(Activity, new NullReferenceException(), new Dictionary<string, string> { { "The RecyclerView is null in OnClick", "DiaryEntryAudioInputFragment" } });
                return;
            }
            // The record row's views are cached so RecordAudio and the later stop branch can
            // update them.
            rvIVRecordStupButton = view.FindViewById<ImageView>(Resource.Id.rv_iv_item_audio_input_record_stop_button);
            rvTVRecordingPanel = view.FindViewById<TextView>(Resource.Id.rv_tv_recording_panel);
            rvTVTimeElapsed = view.FindViewById<TextView>(Resource.Id.rv_tv_recording_panel_time_elapsed);

            //Pseudo-returnstatement. der Derzeitige Status wird invertiert.
            if (isRecording)
            {
                // Stop branch: the UI and timer are reset first, and only then is the recorder
                // stopped.
                isRecording = false;
                rvIVRecordStupButton.SetImageDrawable(ContextCompat.GetDrawable(Activity, Resource.Drawable.microphone));
                rvTVRecordingPanel.Text = GetString(Resource.String.diary_entry_recording_stopped);
                audioTimer.Stop();
                elapsedTime = 0;
                rvTVTimeElapsed.Text = GetString(Resource.String.Empty);
                rvTVTimeElapsed.Visibility = ViewStates.Invisible;
                try
                {
                    // MediaRecorder.Stop throws when no valid audio was captured, for example when
                    // stopping right after starting; the partial file is then deleted and no save
                    // dialog is shown.
                    audioRecorder.Stop();
                }
                catch (Exception ex)
                {
                    CrashReporting.Instance.Report(Activity, ex);
                    DisposeUserRecording();
                    return;
                }
                // A successful stop asks the user to title and save the clip or discard it.
                DisplayUserRecordingDialog();
            }
            else
            {
                if (isPlaying)
                {
                    // Playback is stopped and its button reset before the permission check and the
                    // recording.
                    isPlaying = false;
                    audioPlayer.Stop();
                    rvIVPlayStopButton.SetImageDrawable(ContextCompat.GetDrawable(Activity, Resource.Drawable.play_outline));
                }
                // This only checks permissions; when any of them is missing it requests them and
                // no recording starts on this click.
                RecordAudio(null);
            }
        }

        /// <summary>
        /// Diese Methode ist für den Play-Button im RecyclerView dynamisch zuständig.
        /// </summary>
        /// <param name="riView"></param>
        /// <param name="pos"></param>
        private void PlayStopButtonClick(object riView, int pos)
        {
            // The row view must come from the adapter event; its child views become the active
            // playback controls below.
            View view = riView as View;
            if (view == null)
            {
                CrashReporting.Instance.Report(Activity, new NullReferenceException(), new Dictionary<string, string> { { "The RecyclerView is null in OnClick", "DiaryEntryAudioInputFragment" } });
                return;
            }

            //Aufnahme stoppen. Bedingung ist, dass isRecording auf true gesetzt ist.

            if (this.isRecording)
            {
                isRecording = false;
                rvIVRecordStupButton.SetImageDrawable(ContextCompat.GetDrawable(Activity, Resource.Drawable.microphone));
                rvTVRecordingPanel.Text = GetString(Resource.String.diary_entry_recording_stopped);
                audioTimer.Stop();
                elapsedTime = 0;
                rvTVTimeElapsed.Text = GetString(Resource.String.Empty);
                rvTVTimeElapsed.Visibility = ViewStates.Invisible;
                try
                {
                    audioRecorder.Stop();
                    audioRecorder.Reset();
                }
                catch (Exception ex)
                {
                    CrashReporting.Instance.Report(Activity, ex);
                }

                DisposeUserRecording();
            }

            //Versuchen die MediaObject-Behandlung anzuwenden
            TimeLineEntryMedia mediaObject;
            try
            {
                // The position maps straight into audioList; nothing plays when the lookup fails.
                mediaObject = audioList[pos];
            }
            catch (NullReferenceException ex)
            {
                CrashReporting.Instance.Report(Activity, ex);
                Logger.Log("couldn't get mediaobject");
                return;
            }

            try
            {
                // A record whose file is gone is reported and ignored, and the player state is
                // left as it was.
                if (!new Java.IO.File(mediaObject.FileName).Exists())
                    throw new Java.IO.FileNotFoundException();
            }
            catch (Exception ex)
            {
                CrashReporting.Instance.Report(Activity, ex, new Dictionary<string, string> { { "The audiofile does not exist","DiaryEntryAudioInputFragment"} });
                Logger.Log("couldn't get file");
                return;
            }

            //Stoppt den MediaPlayer. Bedingung ist, dass isPlaying aktuell auf True gesetzt ist.
            if (isPlaying)
            {
                if (!IsNotCurrentlyPlaying(mediaObject.Id))
                {
                    playerIsPaused = true;
                    audioPlayer.Pause();

                    Logger.Log("euw no");
                }
                else
                {
                    playerIsPaused = false;
                    audioPlayer.Stop();

                    Logger.Log("oeh yeah");
                }

                isPlaying = false;
                sbTimer.Stop();

                rvIVPlayStopButton.SetImageDrawable(ContextCompat.GetDrawable(Activity, Resource.Drawable.play_outline));
                rvTVAudioPlayProgress.Text = GetCurrentTimeProgress();

            }
            //Steigt in den IF-Block wenn der Player gepaused ist.
            else if (playerIsPaused)
            {
                playerIsPaused = false;
            }

            // Cases: nothing active, resume after pause, or a switch to another item all run this
            // block. Tapping the playing item again leaves playerIsPaused true for the same ID and
            // skips both blocks, so the item stays paused.
            if (!playerIsPaused || IsNotCurrentlyPlaying(mediaObject.Id))
            {
                //Element in der RecyclerView wird ausgewählt. Play Button und Seekbar wird dynamisch hinzugefügt
                rvIVPlayStopButton = view.FindViewById<ImageView>(Resource.Id.rv_iv_item_audio_input_play_stop_button);
                rvTVAudioPlayProgress = view.FindViewById<TextView>(Resource.Id.rv_tv_seekbar_progress_case_play);
                rvSBAudioPlayProgress = view.FindViewById<SeekBar>(Resource.Id.rv_seekbar_audii);
                rvSBAudioPlayProgress.SetOnSeekBarChangeListener(this);

                //MediaPlayer wird neu initialisiert
                if (audioPlayer != null)
                {
                    // A fresh player per item avoids reusing a player in an unknown state; the
                    // completion listener has to be attached again each time.
                    audioPlayer.Release();
                    audioPlayer.Dispose();
                }
                audioPlayer = new MediaPlayer();
                audioPlayer.SetOnCompletionListener(this);
                rvIVPlayStopButton.SetImageDrawable(ContextCompat.GetDrawable(Activity, Resource.Drawable.stop));

                rvTVAudioPlayProgress.Visibility = ViewStates.Visible;

                mediaIDCurrentlyPlaying = mediaObject.Id;

                //Bindung der File zur AudioFile in der Datenbank anhand der Position
                string file = mediaObject.FileName;

                audioPlayer.SetDataSource(file);
                audioPlayer.Prepare();

                // Example: seek bar at 40 and duration 90000 ms gives 40/100*90000 = 36000 ms for
                // SeekTo, and 36 seconds for elapsedPlayingTime.
                float progrss = rvSBAudioPlayProgress.Progress;
                float duration = audioPlayer.Duration;

                //Berechnung des Timestamps der Audiodatei
                var timeProgress = progrss / 100 * duration;

                //Timestamp verwenden um den Audioplayer dorthin springen zu lassen
                var timeProgressInt = (int)timeProgress;
                audioPlayer.SeekTo(timeProgressInt);

                //Verwendung in der Formatierungsmethode für Textview darunter
                timeProgress /= 1000;

                elapsedPlayingTime = (int)timeProgress;
            }

            if (!playerIsPaused)
            {
                // The seek-bar timer and the player start together, so the counted seconds follow
                // the player position.
                isPlaying = true;
                sbTimer.Start();
                audioPlayer.Start();
            }
        }

        /// <summary>
        /// The player raises this when it reaches the end of the file, because the fragment is
        /// registered as its completion listener.
        /// </summary>
        public void OnCompletion(MediaPlayer _audioPlayer)
        {
            ResetCurrentRecyclerItemAudioPlayer();
        }

        //Im aktuellen Zustand müssen diese Methode verbleiben, wird jedoch nicht verwendet
        public void OnStartTrackingTouch(SeekBar _rvSBAudioPlayProgress)
        {
            
        }

        public void OnStopTrackingTouch(SeekBar _rvSBAudioPlayProgress)
        {
            
        }

        /// <summary>
        /// Diese Methode regelt das Verschieben der geklickten Positionen auf der Seekbar als
        /// auch die passenden Timestamps in der Current Duration Textview.
        /// </summary>
        /// <param name="_rvSBAudioPlayProgress"></param>
        /// <param name="_progress"></param>
        /// <param name="fromUser"></param>
        public void OnProgressChanged(SeekBar _rvSBAudioPlayProgress, int _progress, bool fromUser)
        {
            // Only user drags seek; changes the code makes itself, from the timer or a reset, are
            // ignored here. Example: 75 with duration 200000 ms seeks to 150000 ms and sets 150
            // elapsed seconds.
            if (fromUser)
            {
                float duration = audioPlayer.Duration;
                float singleProgress = (float)_progress;

                Logger.Log("singleProgress = " + singleProgress);


                //Berechnung des Timestamps der Audiodatei
                float tSingleProgress = singleProgress / 100 * duration;

                //Timestamp verwenden um den Audioplayer dorthin springen zu lassen
                int tSingleIntProgress = (int)tSingleProgress;

                //Teil zwei der Progressberechnung
                progress = (int)singleProgress;

                Logger.Log("timeProgress (onprogresschanged): " + tSingleProgress + " int: " + tSingleIntProgress);

                audioPlayer.SeekTo(tSingleIntProgress);
                elapsedPlayingTime = tSingleIntProgress / 1000;
                Activity.RunOnUiThread(() =>
                {
                    rvTVAudioPlayProgress.Text = GetCurrentTimeProgress();
                });
            }
        }

        /// <summary>
        /// Builds "elapsed / total" as mm:ss, with elapsed taken from the counted seconds and total
        /// from the player's duration in milliseconds; the hours part is not included in either
        /// value.
        /// </summary>
        public string GetCurrentTimeProgress()
        {
            //Vorbereitung der Timestamps
            TimeSpan tl = TimeSpan.FromMilliseconds(audioPlayer.Duration);
            string strTL = $"{tl.ToString(@"mm\:ss")}";

            TimeSpan t = TimeSpan.FromSeconds(elapsedPlayingTime);
            return $"{t.ToString(@"mm\:ss")}" + " / " + strTL;
        }

        public string FormatPlayingTime(int time)
        {
            TimeSpan t = TimeSpan.FromSeconds(elapsedPlayingTime);
            return $"{t.ToString(@"mm\:ss")}";
        }

        /// <summary>
        /// Compares against the last-loaded ID, so it also returns false for an item that has
        /// finished or is paused.
        /// </summary>
        public bool IsNotCurrentlyPlaying(string mediaID)
        {
            if (mediaIDCurrentlyPlaying != mediaID)
                return true;

            return false;
        }

        /// <summary>
        /// Diese Methode zeigt den Dialog von der Speicherung der aufgenommenen Daten an.
        /// </summary>
        public void DisplayUserRecordingDialog()
        {
            // The builder's positive handler is empty on purpose, because the real click handlers
            // are attached after Show.
            Android.App.AlertDialog dialog = new Android.App.AlertDialog.Builder(Activity)
                .SetView(Activity.LayoutInflater.Inflate(Resource.Layout.fragment_diary_entry_audio_record_dialog, null))
                .SetTitle(Resource.String.diary_entry_record_finish_dialog_title)
                .SetPositiveButton(Activity.GetString(Resource.String.general_save), (a, b) =>
                {
                })
                .SetNegativeButton(Activity.GetString(Resource.String.general_discard), (a, b) =>
                {
                    // User do not wanna save audio entry
                })
                .SetCancelable(true)
                .Create();

            dialog.Show();

            // GetButton returns the buttons only once the dialog is shown, hence this order.
            Button pBtn = dialog.GetButton((int)DialogButtonType.Positive);
            Button nBtn = dialog.GetButton((int)DialogButtonType.Negative);

            // Setting Click replaces the dialog's own listener, so save no longer closes the
            // dialog by itself; StoreAudioEntry dismisses it only when a title was entered.
            pBtn.Click += ((sender, args) => 
            { 
                StoreAudioEntry(dialog);
                
            });

            // Discard deletes the recorded file before closing; closing the dialog by back press
            // or an outside tap runs neither handler.
            nBtn.Click += ((sender, args)=>
            {
                DisposeUserRecording();
                dialog.Dismiss();
            });
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Save returns the checked IDs under "audio_id_int_array" as an OK result and closes
            // the activity.
            if (item.ItemId == Resource.Id.appbar_Save_button_id_item)
            {
                Intent intent = new Intent();
                string[] audioIDArray = CreateAudioIDArray();
                intent.PutExtra("audio_id_int_array", audioIDArray);

                Activity.SetResult(Result.Ok, intent);
                Activity.Finish();
                return true;
            }
            else
            {
                // Any other menu item also finishes the activity with OK, but without data, so the
                // caller tells the two cases apart by the missing extra.
                Activity.SetResult(Result.Ok);
                Activity.Finish();
            }
            return base.OnOptionsItemSelected(item);
        }

        public string[] GetAudioIDsFromIntent()
        {
            try
            {
                // Returns null when the intent has no such extra.
                return Activity.Intent.GetStringArrayExtra("ori_audio_id_int_array");
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Activity, e);
                return null;
            }
        }

        public void ProcessAudio(string[] audioIDArray)
        {
            // Each ID is loaded from the database and its Id marked as checked; a duplicate ID in
            // the array makes Hashtable.Add throw.
            for (int i = 0; i < audioIDArray.Count(); i++)
            {
                var mediaObject = TimeLineEntryMedia.Get(audioIDArray[i]);

                entryAudioItemsTable.Add(mediaObject.Id, true);
            }
        }

        public string[] CreateAudioIDArray()
        {
            if (audioList != null)
            {
                // The array is sized by the number of checked IDs but filled in audioList order,
                // saving each checked item. Any checked ID with no matching list item leaves a
                // null slot at the end, e.g. table {A,B,C} with list [A,C] gives [A,C,null].
                string[] ids = new string[entryAudioItemsTable.Count];

                int i = 0;
                foreach (TimeLineEntryMedia item in audioList)
                {
                    if (entryAudioItemsTable.ContainsKey(item.Id))
                    {
                        item.Save();
                        ids[i] = item.Id;
                        i++;
                    }
                }
                return ids;
            }
            else
            {
                return null;
            }
        }

        //Diese Methode prüft die Permissions um Audiodateien/Bilder aufzunehmen bzw. Dateien auszulesen oder abzuspeichern
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // An empty result means the request was interrupted, so nothing is shown.
            if (grantResults.Length == 0) // the request was interrupted
                return;

            switch (requestCode)
            {
                case ASK_PERMISSION_RECORD_AUDIO: //Als ASK_PERMISSION_RECORD_AUDIO wenn Audioaufnahmen eine Permission erfordert
                    // Index 0 is the microphone and 1 is read storage, as in
                    // permissionRecordAudioReadWrite; write is not checked. When both are granted,
                    // nothing starts, so the user taps record again.
                    if (grantResults[0] == Permission.Granted && grantResults[1] == Permission.Granted)
                        return;
                    else if (grantResults[0] != Permission.Granted && grantResults[1] != Permission.Granted)
                        Snackbar.Make(baseView, Activity.GetString(Resource.String.snackbar_permission_microphone_and_storage), Snackbar.LengthShort).Show();
                    else if (grantResults[0] != Permission.Granted)
                        Snackbar.Make(baseView, Activity.GetString(Resource.String.snackbar_permission_microphone), Snackbar.LengthShort).Show();
                    else if (grantResults[1] != Permission.Granted)
                        Snackbar.Make(baseView, Activity.GetString(Resource.String.snackbar_permission_storage), Snackbar.LengthShort).Show();
                    break;

                case ASK_PERMISSION_STORAGE: //Als ASK_PERMISSION_STORAGE wenn Bilderaufnahmen eine Permission erfordert

                    // Only the first result is checked; when it is granted, nothing more happens.
                    if (grantResults[0] == Permission.Granted)
                        return;
                    else
                        Snackbar.Make(baseView, GetString(Resource.String.snackbar_permission_storage), Snackbar.LengthShort).Show();

                    break;

                case ASK_PERMISSION_STORAGE_READ: //Als ASK_PERMISSION_STORAGE_READ wenn Bilderaufnahmen eine Permission vom Gerätespeicher der auswählt werden soll erfordert

                    if (grantResults[0] != Permission.Granted)
                        Snackbar.Make(baseView, GetString(Resource.String.snackbar_permission_storage), Snackbar.LengthShort).Show();

                    break;
            }
        }

        private void RecordAudio(object obj)
        {
            // Recording starts only when the microphone, write and read permissions are all
            // granted.
            if (ContextCompat.CheckSelfPermission(Activity, permissionRecordAudio) == (int)Permission.Granted &&
                ContextCompat.CheckSelfPermission(Activity, permissionWrite) == (int)Permission.Granted &&
                ContextCompat.CheckSelfPermission(Activity, permissionRead) == (int)Permission.Granted)
            {
                RecordAudio();
            }
            else if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissionRecordAudio) || ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissionRead))
            {
                // Flagged before the Snackbar, so a pause caused by the later system dialog keeps
                // the player and recorder. The Snackbar stays until OK, and every branch then
                // requests all three permissions.
                isRequestingPermission = true;
                // Display some sort of explanation to the user using Snackbar
                if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissionRecordAudio) && ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissionRead))
                {
                    Snackbar.Make(baseView, GetString(Resource.String.snackbar_permission_required_storage_and_audio), Snackbar.LengthIndefinite)
                        .SetAction(AppResources.DialogOk, delegate { ActivityCompat.RequestPermissions(Activity, permissionRecordAudioReadWrite, ASK_PERMISSION_RECORD_AUDIO); }).Show();
                }
                else if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissionRecordAudio))
                {
                    Snackbar.Make(baseView, GetString(Resource.String.snackbar_permission_required_storage_and_audio), Snackbar.LengthIndefinite)
                        .SetAction(AppResources.DialogOk, delegate { ActivityCompat.RequestPermissions(Activity, permissionRecordAudioReadWrite, ASK_PERMISSION_RECORD_AUDIO); }).Show();
                }
                else if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissionRead))
                {
                    Snackbar.Make(baseView, GetString(Resource.String.snackbar_permission_required_storage_read), Snackbar.LengthIndefinite)
                        .SetAction(AppResources.DialogOk, delegate { ActivityCompat.RequestPermissions(Activity, permissionRecordAudioReadWrite, ASK_PERMISSION_RECORD_AUDIO); }).Show();
                }

            }
            else
            {
                // Without any rationale to show, all three are requested at once; the system may
                // answer straight away when the user chose not to be asked again.
                isRequestingPermission = true;
                // Request permission. It's possible this can be auto answered if device policy
                // sets the permission in a given state or the user denied the permission
                // previously and checked "Never ask again".
                ActivityCompat.RequestPermissions(Activity, permissionRecordAudioReadWrite, ASK_PERMISSION_RECORD_AUDIO);
            }
        }

        private void RecordAudio()
        {
            CreateDirectoryForAudio();
            // The file name comes from the current time using 12-hour hours plus an AM/PM
            // designator; two recordings started in the same second get the same name.
            App._file = new Java.IO.File(App._dir, string.Format("{0:yyyy-MM-dd_hh-mm-ss-tt}.3gpp", DateTime.Now));

            string pathSave = App._file.Path;

            // Every tick adds one second and shows it as mm:ss in the record row; the row view is
            // set on the UI thread.
            audioTimer = new System.Timers.Timer(1000);
            audioTimer.Elapsed += (sender, e) =>
            {
                elapsedTime += 1;

                TimeSpan t = TimeSpan.FromSeconds(elapsedTime);
                string strTime = $"{t.ToString(@"mm\:ss")}";

                Activity.RunOnUiThread(() =>
                {
                    rvTVTimeElapsed.Text = strTime;
                });
            };

            // Any earlier recorder is released before a new one takes the microphone.
            if (audioRecorder != null)
            {
                audioRecorder.Release();
                audioRecorder.Dispose();
            }

            audioRecorder = new MediaRecorder();
            audioRecorder.Reset();
            // MediaRecorder requires this call order: source, output format, encoder, output file,
            // then Prepare before Start.
            audioRecorder.SetAudioSource(AudioSource.Mic);
            audioRecorder.SetOutputFormat(OutputFormat.ThreeGpp);
            audioRecorder.SetAudioEncoder(AudioEncoder.AmrNb);
            audioRecorder.SetOutputFile(pathSave);
            audioRecorder.Prepare();
            audioRecorder.Start();
            audioTimer.Start();

            isRecording = true;
            rvIVRecordStupButton.SetImageDrawable(ContextCompat.GetDrawable(Activity, Resource.Drawable.stop));
            rvTVRecordingPanel.Text = GetString(Resource.String.diary_entry_recording);
            rvTVTimeElapsed.Visibility = ViewStates.Visible;
        }

        private void CreateDirectoryForAudio()
        {
            // GetDir returns an app-private directory and creates it when it does not exist.
            App._dir = Activity.GetDir("SelmeTia_Audio", FileCreationMode.Private);
        }

        private void StoreAudioEntry(Dialog dialog)
        {
            EditText etAudioTitle = dialog.FindViewById<EditText>(Resource.Id.diary_entry_record_edit_text);

            // An empty title shows an error on the field and keeps the dialog open, since the save
            // handler does not dismiss it.
            if (etAudioTitle.Text.Length == 0)
            {
                etAudioTitle.SetError(Activity.GetString(Resource.String.error_no_title), null);
                etAudioTitle.RequestFocus();
                return;
            }

            TimeLineEntryMedia dbItem = new TimeLineEntryMedia();
            dbItem.TimeLineEntryMediaType = TimeLineEntryMediaType.Audio;
            dbItem.Title = etAudioTitle.Text;
            // The record points at the file of the most recent recording held in App._file.
            dbItem.FileName = App._file.Path;

            // Saved before the ID is used, so the record has its Id when it goes into the table.
            dbItem.Save();
            audioList.Add(dbItem);

            // New recordings start out checked and will be returned on save.
            entryAudioItemsTable.Add(dbItem.Id, true);
            try
            {

                adapter.UpdateModel(audioList, entryAudioItemsTable);
            }
            catch (NullReferenceException ex)
            {
                CrashReporting.Instance.Report(Activity, ex);
            }
            dialog.Dismiss();
            
        }

        private void DisposeUserRecording()
        {
            // The File reference is copied before App._file is cleared, so the background delete
            // still has the file.
            if (App._file.Exists())
            {
                Java.IO.File recordedFile = App._file;
                Task.Run(() =>
                    {
                        recordedFile.Delete();
                    });
                App._file = null;
            }
        }

        public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Activity results are only passed on to the base class.
            base.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
