/*
 * Records microphone audio into app-private storage, lists stored audio media in a RecyclerView,
 * and plays entries back with a per-row seek bar. Row clicks come in through adapter callbacks:
 * the final position starts or stops recording, earlier positions play, pause or switch playback,
 * and a long press deletes. One MediaRecorder, one MediaPlayer and the flags isRecording,
 * isPlaying and playerIsPaused are shared by all handlers, and the row views being driven are
 * cached in fields. Starting a recording first passes a runtime-permission check. Stopping it
 * opens a title dialog that either saves a TimeLineEntryMedia pointing at the static App._file or
 * deletes that file. Two one-second timers update the recording clock and the playback progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Api;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.MedicalFile.Diary.Adapters;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;
using Xamarin.Essentials;
using Environment = System.Environment;
using Android;

namespace SelmeTia.Droid.Components.MedicalFile.Fragments
{
    /// <summary>
    /// Implements the completion and seek-bar listener interfaces so the fragment itself can be
    /// handed to MediaPlayer.SetOnCompletionListener and SeekBar.SetOnSeekBarChangeListener.
    /// </summary>
    public class MedicalDataAudioInputFragment : DataFragment, MediaPlayer.IOnCompletionListener, SeekBar.IOnSeekBarChangeListener
    {

        private int entryID;
        private TimeLineEntry entry;

        //layout
        private View baseView, view;

        //recycler view
        private RecyclerView RecyclerView;
        /// <summary>
        /// Views inside whichever row is currently recording or playing. They are re-fetched with
        /// FindViewById on each click, and the timers and handlers write through them, so they
        /// always refer to the most recently clicked row.
        /// </summary>
        private ImageView rvIVRecordStupButton;
        private TextView rvTVRecordingPanel;
        private TextView rvTVTimeElapsed;
        private TextView rvTVAudioPlayProgress;
        /// <summary>
        /// Play button, progress text and seek bar of the playing row, rebound only when a new
        /// playback is set up in PlayStopButtonClick.
        /// </summary>
        private ImageView rvIVPlayStopButton;
        private SeekBar rvSBAudioPlayProgress;

        // Data
        private List<TimeLineEntryMedia> audioList;
        /// <summary>
        /// Built once the database is connected; RecyclerViewItemClick compares positions against
        /// its ItemCount.
        /// </summary>
        private MedicalDataAudioRecyclerAdapter adapter;

        //Permissions
        private readonly string[] permissionReadWrite =
        {
            Manifest.Permission.ReadExternalStorage,
            Manifest.Permission.WriteExternalStorage
        };
        private readonly string[] permissionRecordAudioReadWrite =
        {
            Manifest.Permission.RecordAudio,
            Manifest.Permission.ReadExternalStorage,
            Manifest.Permission.WriteExternalStorage
        };
        private const string permissionRead = Manifest.Permission.ReadExternalStorage;
        private const string permissionWrite = Manifest.Permission.WriteExternalStorage;
        private const string permissionRecordAudio = Manifest.Permission.RecordAudio;
        /// <summary>
        /// Request codes passed to RequestPermissions and matched in OnRequestPermissionsResult.
        /// </summary>
        public const int ASK_PERMISSION_RECORD_AUDIO = 0;
        public const int ASK_PERMISSION_STORAGE = 1;
        public const int ASK_PERMISSION_STORAGE_READ = 2;

        //State
        private bool isRecording, isPlaying, playerIsPaused, isRequestingPermission;

        //Audio
        private System.Timers.Timer audioTimer, sbTimer;
        /// <summary>
        /// elapsedTime counts recording seconds, elapsedPlayingTime counts playback seconds, and
        /// progress holds the seek-bar percentage from 0 to 100.
        /// </summary>
        private int elapsedTime, elapsedPlayingTime, progress;
        /// <summary>
        /// Id of the media last loaded into the player, used by IsNotCurrentlyPlaying to tell a
        /// pause on the same row from a switch to another row.
        /// </summary>
        private string mediaIDCurrentlyPlaying;
        

        //Codes
        public const int REQUEST_AUDIO_RECORDING = 0;
        public const int SELECT_FILE = 1;

        //Audio recording and playing
        private MediaRecorder audioRecorder;
        private MediaPlayer audioPlayer;
        public override void OnAttach(Context _context)
        {
            base.OnAttach(_context);
        }
        /// <summary>
        /// Inflates the layout, creates the recorder and player, and enables the options menu; the
        /// list itself is filled later in OnDatabaseConnected.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.MedicalDataAudioInputFragment, container, false);

            //RecyclerView
            RecyclerView = view.FindViewById<RecyclerView>(Resource.Id.medDataAudioInputTypeRecyclerView);
            baseView = view.FindViewById(Resource.Id.medDataAudioInputTypeContainer);

            audioRecorder = new MediaRecorder();
            audioPlayer = new MediaPlayer();

            HasOptionsMenu = true;

            // When the stored username is not a valid email, the recorder options container is
            // hidden.
            if(!Api.MedApi.Username.IsValidEmail())
                view.FindViewById(Resource.Id.media_AudioRecorderOptionsContainer).Visibility = ViewStates.Gone;

            return view;
        }
        /// <summary>
        /// OnPause may have released and nulled the player, so a fresh one is created here. The
        /// playback timer is only built here and is started later by PlayStopButtonClick.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            // Clears the flag that OnRequestPermissionsResult sets, so the next OnPause tears down
            // again.
            isRequestingPermission = false;

            audioPlayer?.Release();
            audioPlayer = new MediaPlayer();

            // Each tick adds one second of playback and converts it to a percentage of Duration,
            // which is in milliseconds. For example, 30 s into a 120000 ms clip gives
            // 30*1000/120000 = 0.25, then 25, then progress 25.
            sbTimer = new System.Timers.Timer(1000);
            sbTimer.Elapsed += (sender, e) =>
            {
                elapsedPlayingTime++;

                TimeSpan t = TimeSpan.FromSeconds(elapsedPlayingTime);
                string strDuration = t.ToString(@"mm\:ss");
                float now = elapsedPlayingTime;
                float all = audioPlayer.Duration;

                float percentNow = now * 1000 / all;
                percentNow = percentNow * 100;
                progress = (int)percentNow;
                // Clamped because the counter can go past the clip length before completion resets
                // it.
                progress = Math.Min(progress, 100);
                Logger.Log("progress: " + percentNow.ToString());
                


                string timeProgress = GetCurrentTimeProgress();
                // System.Timers.Timer raises Elapsed on a pool thread, so view updates are posted
                // to the UI thread.
                Activity.RunOnUiThread(() =>
                {
                    rvTVAudioPlayProgress.Text = timeProgress;
                    rvSBAudioPlayProgress.Progress = progress;
                });
            };
        }


        /// <summary>
        /// Keeps only media rows whose type casts to 1, then builds the list from them.
        /// </summary>
        protected override void OnDatabaseConnected()
        {
            audioList = TimeLineEntryMedia.Where(tmem => (int)tmem.TimeLineEntryMediaType == 1).ToList();
            PopulateRecyclerView();
        }
        /// <summary>
        /// Called from OnCompletion. It stops the progress timer, clears both playback flags so the
        /// next click starts a new playback, and restores the row to its idle look.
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
                rvIVPlayStopButton.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.ic_play));
                rvTVAudioPlayProgress.Text = GetString(Resource.String.media_file_default_time);
                rvTVAudioPlayProgress.Visibility = ViewStates.Invisible;
            });


        }
        /// <summary>
        /// Teardown is skipped while isRequestingPermission is set. Otherwise the player and
        /// recorder are released and nulled; OnResume recreates the player and RecordAudio
        /// recreates the recorder.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();

            if (!isRequestingPermission)
            {
                if (sbTimer != null)
                    sbTimer.Stop();
                isPlaying = false;

                if (audioPlayer != null)
                {
                    audioPlayer.Release();
                    audioPlayer.Dispose();
                    audioPlayer = null;
                }

                if (audioRecorder != null)
                {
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
        /// Attaches a vertical list with dividers and routes the adapter's three callbacks to the
        /// handlers below.
        /// </summary>
        public void PopulateRecyclerView()
        {
            RecyclerView.SetLayoutManager(new LinearLayoutManager(Activity));

            adapter = new MedicalDataAudioRecyclerAdapter(Activity, audioList);
            RecyclerView.SetAdapter(adapter);

            RecyclerView.AddItemDecoration(new Helpers.DividerItemDecoration(Activity, LinearLayoutManager.Vertical));

            adapter.ItemClick = RecyclerViewItemClick;
            adapter.ItemNewClick += RecyclerViewItemNewClick;
            adapter.ItemLongClick += RecyclerViewItemLongClick;
        }


        /// <summary>
        /// Acts only on the final position; taps on any other row are ignored here.
        /// </summary>
        private void RecyclerViewItemNewClick(object recyclerItemView, int i)
        {
            if (i == adapter.ItemCount - 1)
            {
                RecordStopButtonClick(recyclerItemView);
            }
        }

        /// <summary>
        /// Positions before the final one are played. The position indexes audioList directly, so
        /// the adapter must show items in the same order as that list.
        /// </summary>
        private void RecyclerViewItemClick(object recyclerItemView, int i)
        {
            if (i < adapter.ItemCount - 1)
            {
                PlayStopButtonClick(recyclerItemView, i);
            }
        }
        /// <summary>
        /// Asks for confirmation before deleting; only the positive button calls DeleteAudioItem,
        /// and cancel just closes the dialog.
        /// </summary>
        private void RecyclerViewItemLongClick(object sender, int i)
        {
            var tmem = audioList.ElementAt(i);

            var dialog = new Android.Support.V7.App.AlertDialog.Builder(Activity);
            dialog.SetTitle(GetString(Resource.String.generic_delete));
            dialog.SetMessage(GetString(Resource.String.generic_verification_warning));
            dialog.SetCancelable(true);
            dialog.SetPositiveButton(Resource.String.dialog_ok, delegate
            {
                DeleteAudioItem(i);
            });
            dialog.SetNegativeButton(Activity.GetString(Resource.String.dialog_cancel), delegate
            {
                return;
            });
            dialog.Create().Show();
        }
        /// <summary>
        /// Order of steps: read the item, remove its file, delete the stored record, remove it from
        /// the list, then refresh the adapter. If the file step throws, the method returns before
        /// the record is deleted.
        /// </summary>
        public void DeleteAudioItem(int pos)
        {
            var meatList = audioList;
            TimeLineEntryMedia media;
            try
            {
                media = meatList[pos];
            }
            catch (IndexOutOfRangeException e)
            {
                CrashReporting.Instance.Report(Activity, e);
                return;
            }

            try
            {
                var file = new Java.IO.File(media.FileName);
                if (file.Exists())
                {
                    // The file is deleted on a background task, and the method continues without
                    // waiting for it.
                    Task.Run(() =>
                    {
                        file.Delete();
                    });
                }
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Activity, e, new Dictionary<string, string>
            {
                { "The audiofile does not exist", "DiaryEntryAudioInputFragment"
            }
                });
                return;
            }

            // Removes the persisted record; the in-memory list is updated separately below.
            media.Delete();

            try
            {
                audioList.RemoveAt(pos);
            }
            catch (IndexOutOfRangeException e)
            {
                CrashReporting.Instance.Report(Activity, e);
                return;
            }

            // Hands the same list instance, now one item shorter, back to the adapter.
            adapter.UpdateModel(audioList);
        }
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            // Clears items already in the menu so only this fragment's entries are shown.
            menu.Clear();
            inflater.Inflate(Resource.Menu.DiaryEntryAudioInputMenu, menu);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Both the Home button and the add action leave the screen: the back stack is popped
            // when it has entries, otherwise the activity handles back.
            if (item.ItemId == Android.Resource.Id.Home || item.ItemId == Resource.Id.diaryEntryAudioInput_actionbarAdd)
            {
                if (FragmentManager.BackStackEntryCount > 0)
                {
                    FragmentManager.PopBackStack();
                }
                else
                {
                    Activity.OnBackPressed();
                }

                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Toggles recording. The recording row's views are cached first so that RecordAudio, the
        /// timer and the stop branch can update them.
        /// </summary>
        private void RecordStopButtonClick(object riView)
        {
            //Find view holder
            var audioRecyclerItemView = riView as View;
            if (audioRecyclerItemView == null)
            {
                CrashReporting.Instance.Report(Activity, new NullReferenceException(),
                    new Dictionary<string, string> { { "The RecyclerView is null in OnClick", "DiaryEntryAudioInputFragment" } });
                return;
            }


            rvIVRecordStupButton = audioRecyclerItemView.FindViewById<ImageView>(Resource.Id.media_AudioInputRecyclerRecordButton);
            rvTVRecordingPanel = audioRecyclerItemView.FindViewById<TextView>(Resource.Id.media_AudioInputRecyclerRecordingPanel);
            rvTVTimeElapsed = audioRecyclerItemView.FindViewById<TextView>(Resource.Id.media_AudioInputRecyclerTimeElapsed);


            // Stopping resets the row to idle and opens the title dialog, which decides whether
            // the file in App._file is kept or deleted.
            if (isRecording) //Stop recording
            {
                try
                {
                    // A RuntimeException from Stop is reported rather than thrown, so the UI still
                    // resets and the dialog still appears.
                    audioRecorder.Stop();
                }
                catch (Java.Lang.RuntimeException e)
                {
                    CrashReporting.Instance.Report(Activity, e);
                }

                isRecording = false;
                rvIVRecordStupButton.SetImageDrawable(ContextCompat.GetDrawable(Activity, Resource.Drawable.ic_record));
                rvTVRecordingPanel.Text = GetString(Resource.String.media_record_recordAudio_notRecording);
                audioTimer.Stop();
                elapsedTime = 0;
                rvTVTimeElapsed.Text = GetString(Resource.String.media_audioFile_default_time);
                rvTVTimeElapsed.Visibility = ViewStates.Invisible;
                DisplayUserRecordingDialog();
            }
            else //Start recording
            {
                // Playback is stopped before recording, and the icon is reset on the row that last
                // played.
                if (isPlaying)
                {
                    isPlaying = false;
                    audioPlayer.Stop();
                    rvIVPlayStopButton.SetImageDrawable(ContextCompat.GetDrawable(Activity, Resource.Drawable.ic_play));
                }
                // Goes through the permission check; recording starts only once every needed
                // permission is granted.
                RecordAudio(null);
            }
        }

        /// <summary>
        /// Any running recording is discarded first. If the same row is playing it pauses; if
        /// another row is playing it stops and the clicked row starts. A paused row resumes by
        /// rebuilding the player and seeking to its seek-bar position.
        /// </summary>
        private void PlayStopButtonClick(object riView, int pos)
        {
            //Find view holder
            var playingAudioView = riView as View;
            if (playingAudioView == null)
            {
                CrashReporting.Instance.Report(Activity, new NullReferenceException(),
                    new Dictionary<string, string>
                    {
                        { "The RecyclerView is null in OnClick", "DiaryEntryAudioInputFragment"}
                    });
                return;
            }

            //----- Stop recording ---------------
            if (isRecording)
            {
                isRecording = false;
                rvIVRecordStupButton.SetImageDrawable(ContextCompat.GetDrawable(Activity, Resource.Drawable.ic_record));
                rvTVRecordingPanel.Text = GetString(Resource.String.media_record_recordAudio_notRecording);
                audioTimer.Stop();
                elapsedTime = 0;
                rvTVTimeElapsed.Text = GetString(Resource.String.media_audioFile_default_time);
                rvTVTimeElapsed.Visibility = ViewStates.Invisible;
                try
                {
                    audioRecorder.Stop();
                }
                catch (Exception e)
                {
                    CrashReporting.Instance.Report(Activity, e);
                }

                DisposeUserRecording();
            }

            //----- Playing media ---------------
            TimeLineEntryMedia entryMedia;
            try
            {
                entryMedia = audioList[pos];
            }
            catch (NullReferenceException e)
            {
                CrashReporting.Instance.Report(Activity, e);
                Logger.Log("couldn't get mediaobject");
                return;
            }
            // The file must still exist on disk; otherwise the click is reported and ignored, and
            // the player state is left unchanged.
            try
            {
                if (!new Java.IO.File(entryMedia.FileName).Exists())
                    throw new Java.IO.FileNotFoundException();
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Activity, e, new Dictionary<string, string>
            {
                { "The audiofile does not exist", "DiaryEntryAudioInputFragment"
            }
            });
                Logger.Log("couldn't get file");
                return;
            }
            // Same row: pause and set playerIsPaused, so the setup block below is skipped.
            // Different row: stop and clear playerIsPaused, so the clicked row is set up and
            // started.
            if (isPlaying)
            {
                if (!IsNotCurrentlyPlaying(entryMedia.Id))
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
                rvIVPlayStopButton.SetImageDrawable(ContextCompat.GetDrawable(Activity, Resource.Drawable.ic_play));
                rvTVAudioPlayProgress.Text = GetCurrentTimeProgress();
            }
            else if (playerIsPaused)
            {
                playerIsPaused = false;
            }

            // Reached on a fresh start, on a resume, or on a switch to another row. For example, a
            // second click on a playing row leaves playerIsPaused true for the same id, so nothing
            // here runs and playback stays paused.
            if (!playerIsPaused || IsNotCurrentlyPlaying(entryMedia.Id))
            {
                //Object needs to be refreshed to point to the right mediaID
                rvIVPlayStopButton = playingAudioView.FindViewById<ImageView>(Resource.Id.media_AudioInputRecyclerPlayButton);
                rvTVAudioPlayProgress = playingAudioView.FindViewById<TextView>(Resource.Id.media_AudioInputRecyclerPlayProgress);
                rvSBAudioPlayProgress = playingAudioView.FindViewById<SeekBar>(Resource.Id.media_AudioInputRecyclerSeekBar);
                rvSBAudioPlayProgress.SetOnSeekBarChangeListener(this);
                // Each playback gets a new player, and the fragment listens for its completion.
                audioPlayer?.Release();
                audioPlayer = new MediaPlayer();
                audioPlayer.SetOnCompletionListener(this);


                rvIVPlayStopButton.SetImageDrawable(ContextCompat.GetDrawable(Activity, Resource.Drawable.ic_stop));
                rvTVAudioPlayProgress.Visibility = ViewStates.Visible;
                mediaIDCurrentlyPlaying = entryMedia.Id;
                var path = entryMedia.FileName;
                audioPlayer.SetDataSource(path);
                audioPlayer.Prepare();

                //Continue from the seekbar position
                float seekProgress = rvSBAudioPlayProgress.Progress;
                float duration = audioPlayer.Duration;
                var startPosition = seekProgress / 100f * duration;
                audioPlayer.SeekTo((int)startPosition);
                elapsedPlayingTime = (int)(startPosition / 1000f); //milis to seconds
            }

            // Starts both the player and the tick timer unless this click only paused.
            if (!playerIsPaused)
            {
                isPlaying = true;
                sbTimer.Start();
                audioPlayer.Start();
            }

        }
        public void OnCompletion(MediaPlayer _audioPlayer)
        {
            ResetCurrentRecyclerItemAudioPlayer();
        }
        /// <summary>
        /// Drag start and end need no handling; seeking is done in OnProgressChanged.
        /// </summary>
        public void OnStartTrackingTouch(SeekBar _rvSBAudioPlayProgress)
        {
        }

        public void OnStopTrackingTouch(SeekBar _rvSBAudioPlayProgress)
        {
        }

        /// <summary>
        /// Only user drags seek; changes made by the timer arrive with fromUser false and are
        /// ignored. For example, 50 on a 200000 ms clip seeks to 100000 ms and sets the counter to
        /// 100 s.
        /// </summary>
        public void OnProgressChanged(SeekBar _rvSBAudioPlayProgress, int _progress, bool fromUser)
        {
            if (fromUser)
            {
                var duration = audioPlayer.Duration;
                var progressPercent = _progress;
                var percent = progressPercent / 100f;
                var percentNow = percent * duration;
                var position = (int)percentNow;
                progress = (int)progressPercent;
                audioPlayer.SeekTo(position);
                elapsedPlayingTime = position / 1000; //milis to seconds

                Activity.RunOnUiThread(() =>
                {
                    rvTVAudioPlayProgress.Text = GetCurrentTimeProgress();
                });
            }
            
        }
        /// <summary>
        /// Builds "elapsed / total" in mm:ss. For example, 75 s into a 200000 ms clip gives "01:15
        /// / 03:20".
        /// </summary>
        public string GetCurrentTimeProgress()
        {
            var t = TimeSpan.FromMilliseconds(audioPlayer.Duration);
            var strDuration = t.ToString(@"mm\:ss");

            return TimeSpan.FromSeconds(elapsedPlayingTime).ToString(@"mm\:ss") + " / " + strDuration;
        }
        public string FormatPlayingTime(int time)
        {
            var t = TimeSpan.FromSeconds(elapsedPlayingTime);
            return t.ToString(@"mm\:ss");
        }

        /// <summary>
        /// Also true before anything has played, since the stored id then differs from any given
        /// id.
        /// </summary>
        public bool IsNotCurrentlyPlaying(string mediaID)
        {
            return mediaIDCurrentlyPlaying != mediaID;
        }

        /// <summary>
        /// Empty delegates are passed for the buttons, and the real Click handlers are attached
        /// after Show because GetButton has no button before the dialog is shown. This lets a
        /// positive click keep the dialog open when the title is empty.
        /// </summary>
        public void DisplayUserRecordingDialog()
        {
            var dialog = new Android.App.AlertDialog
                .Builder(Activity)
                .SetView(Activity.LayoutInflater.Inflate(Resource.Layout.MedicalDataAudioInputFragment_DialogAddNewTitle, null))
                .SetTitle(Resource.String.audioDialog_additionalDataChoices)
                .SetPositiveButton(
                    Activity.GetString(Resource.String.generic_ok),
                    delegate { })
                .SetNegativeButton(
                    Activity.GetString(Resource.String.generic_cancel),
                    delegate { })
                .SetCancelable(true)
                .Create();
            dialog.Show();

            var btnPos = dialog.GetButton((int)DialogButtonType.Positive);
            var btnNeg = dialog.GetButton((int)DialogButtonType.Negative);

            btnPos.Click += (sender, args) =>
            {
                StoreAudioEntry(dialog);
            };

            // Cancel deletes the just-recorded file and closes the dialog.
            btnNeg.Click += (sender, args) =>
            {
                DisposeUserRecording();
                dialog.Dismiss();
            };
        }


        /// <summary>
        /// Sets isRequestingPermission so the next OnPause skips teardown. An empty result means
        /// the request was interrupted and nothing is done.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            isRequestingPermission = true;
            if (grantResults.Length == 0) // the request was interrupted
                return;

            var allPermissionsGranted = true;
            foreach (var t in grantResults)
            {
                if (t == Permission.Denied)
                {
                    allPermissionsGranted = false;
                }
            }

            switch (requestCode)
            {
                // The record request needs every requested permission granted; the two storage
                // codes look only at the first result.
                case ASK_PERMISSION_RECORD_AUDIO:
                    if (allPermissionsGranted)
                        RecordAudio();
                    else
                        Snackbar.Make(baseView, Activity.GetString(Resource.String.media_missingRecordAudioPermission_minor), Snackbar.LengthShort).Show();
                    break;
                case ASK_PERMISSION_STORAGE:
                    if (grantResults[0] == Permission.Granted)
                    {
                        RecordAudio();
                    }
                    else
                    {
                        Snackbar.Make(baseView, GetString(Resource.String.media_missingStoragePermission), Snackbar.LengthShort).Show();
                    }
                    break;
                case ASK_PERMISSION_STORAGE_READ:
                    if (grantResults[0] == Permission.Granted)
                    {
                        Logger.Log("this is the bastard");
                    }
                    else
                    {
                        Snackbar.Make(baseView, GetString(Resource.String.media_missingStoragePermission), Snackbar.LengthShort).Show();
                    }
                    break;
            }
        }

        /// <summary>
        /// Collects every permission not yet granted. When all are granted, recording starts at
        /// once. If the system wants a rationale for both storage permissions or for audio, a
        /// Snackbar's OK action sends the request; with no rationale, the request goes out
        /// directly.
        /// </summary>
        private void RecordAudio(Object obj)
        {
            var permissionRecordAudioCheck = ContextCompat.CheckSelfPermission(Activity, permissionRecordAudio);
            var permissionWriteCheck = ContextCompat.CheckSelfPermission(Activity, permissionWrite);
            var permissionReadCheck = ContextCompat.CheckSelfPermission(Activity, permissionRead);

            var permissionsToAsk = new List<string>();

            if (permissionRecordAudioCheck != Permission.Granted)
                permissionsToAsk.Add(permissionRecordAudio);
            if (permissionWriteCheck != Permission.Granted)
                permissionsToAsk.Add(permissionWrite);
            if (permissionReadCheck != Permission.Granted)
                permissionsToAsk.Add(permissionRead);

            if (permissionRecordAudioCheck == Permission.Granted &&
                permissionWriteCheck == Permission.Granted &&
                permissionReadCheck == Permission.Granted)
            {
                RecordAudio();
            }
            else
            {
                if (ShouldShowRequestPermissionRationale(permissionWrite) ||
                    ShouldShowRequestPermissionRationale(permissionRead) ||
                    ShouldShowRequestPermissionRationale(permissionRecordAudio))
                {
                    if (ShouldShowRequestPermissionRationale(permissionWrite) &&
                               ShouldShowRequestPermissionRationale(permissionRead))
                    {
                        Snackbar
                            .Make(baseView, GetString(Resource.String.app_permissionRideAudio), Snackbar.LengthIndefinite)
                            .SetAction(AppResources.DialogOk, (v) =>
                            {
                                RequestPermissions(permissionsToAsk.ToArray(), ASK_PERMISSION_RECORD_AUDIO);
                            }).Show();
                    }
                    else if (ShouldShowRequestPermissionRationale(permissionRecordAudio))
                    {
                        Snackbar
                    .Make(baseView, GetString(Resource.String.app_permissionRideAudio), Snackbar.LengthIndefinite)
                    .SetAction(AppResources.DialogOk, (v) =>
                    {
                        RequestPermissions(permissionsToAsk.ToArray(), ASK_PERMISSION_RECORD_AUDIO);
                    }).Show();
                    }


                }
                else
                {
                    RequestPermissions(permissionsToAsk.ToArray(), ASK_PERMISSION_RECORD_AUDIO);
                }
            }


        }

        /// <summary>
        /// Creates the audio directory, names the file after the current local time with a .3gpp
        /// extension, and stores it in App._file for the dialog to save or delete later.
        /// </summary>
        private void RecordAudio()
        {
            CreateDirectoryForAudio();
            App._file = new Java.IO.File(App._dir, String.Format("{0:yyyy-MM-dd_HH-mm-ss}.3gpp", DateTime.Now));

            string _filePath = App._file.Path;

            // A new timer is built for each recording; every tick adds a second and shows it as
            // mm:ss on the recording row.
            audioTimer = new System.Timers.Timer(1000);
            audioTimer.Elapsed += (sender, e) =>
            {
                elapsedTime++;
                TimeSpan t = TimeSpan.FromSeconds(elapsedTime);
                string strTime = t.ToString(@"mm\:ss");
                Activity.RunOnUiThread(() =>
                {
                    rvTVTimeElapsed.Text = strTime;
                });
            };

            // Any earlier recorder is released before a fresh one is made, since OnPause or a
            // previous recording may have left one behind.
            if (audioRecorder != null)
            {
                audioRecorder.Release();
                audioRecorder.Dispose();
            }
            audioRecorder = new MediaRecorder();

            audioRecorder.Reset();
            // MediaRecorder needs this order: source, output format, encoder, output file, then
            // Prepare and Start. Calling them out of order throws.
            audioRecorder.SetAudioSource(AudioSource.Mic);
            audioRecorder.SetOutputFormat(OutputFormat.ThreeGpp);
            audioRecorder.SetAudioEncoder(AudioEncoder.AmrNb);
            audioRecorder.SetOutputFile(_filePath);
            audioRecorder.Prepare();
            audioRecorder.Start();
            audioTimer.Start();

            isRecording = true;
            rvIVRecordStupButton.SetImageDrawable(ContextCompat.GetDrawable(Activity, Resource.Drawable.ic_stop));
            rvTVRecordingPanel.Text = GetString(Resource.String.media_record_recordAudio_recording);
            rvTVTimeElapsed.Visibility = ViewStates.Visible;
        }
        /// <summary>
        /// Context.GetDir creates the directory if it is missing and returns a folder private to
        /// the app.
        /// </summary>
        private void CreateDirectoryForAudio()
        {
            App._dir = Context.GetDir("SelmeTia_Audio", FileCreationMode.Private);
        }

        /// <summary>
        /// An empty title sets an error on the field and returns with the dialog still open.
        /// Otherwise a media record is saved using the path in App._file, so this must run after
        /// RecordAudio and before DisposeUserRecording clears that file.
        /// </summary>
        private void StoreAudioEntry(Dialog dialog)
        {
            //Get titleBar from input
            var titleDialog = dialog.FindViewById<EditText>(Resource.Id.media_AudioAddNewTitleET);
            if (titleDialog.Text.Length == 0)
            {
                titleDialog.SetError(Activity.GetString(Resource.String.dialog_enterValue), null);
                titleDialog.RequestFocus();
                return;
            }

            //Create audioMedia object and store
            TimeLineEntryMedia audioM = new TimeLineEntryMedia
            {
                TimeLineEntryMediaType = TimeLineEntryMediaType.Audio,
                Title = titleDialog.Text,
                FileName = App._file.Path
            };
            audioM.Save();

            // The new item is appended to the list, which places it before the final recorder
            // position the adapter uses.
            audioList.Add(audioM);

            try
            {
                adapter.UpdateModel(audioList);
            }
            catch (NullReferenceException e)
            {
                CrashReporting.Instance.Report(Activity, e);
            }

            dialog.Dismiss();
        }
        /// <summary>
        /// Deletes the unsaved recording on a background task. App._file is cleared only when the
        /// file existed.
        /// </summary>
        private void DisposeUserRecording()
        {
            if (App._file.Exists())
            {
                var file = App._file;
                Task.Run(() =>
                {
                    file.Delete();
                });

                App._file = null;
            }
        }
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Static holder shared by every instance: RecordAudio sets both fields, StoreAudioEntry
        /// reads _file, and DisposeUserRecording deletes and clears it.
        /// </summary>
        public static class App
        {
            public static Java.IO.File _file;
            public static Java.IO.File _dir;
        }
    }
}
