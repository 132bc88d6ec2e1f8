/*
 * Builds the rows of a moment-selection screen and then the rows of a follow-up screen for
 * approving their times. SelectMomentsViewModel makes one SelectMomentIntakeModel per stored
 * Moment and ticks those with a dose whose prescription belongs to the chosen UserProduct. It
 * keeps the rows sorted by minute of day, with InitialChecks as an index-aligned record of the
 * starting ticks. ProcessCheckedIntakes then writes the ticks into a PrescriptionSetupViewModel
 * and saves it. SetMomentTimeViewModel takes such a list of intakes and holds an index-aligned
 * Times list for the time pickers, and ProcessTimes writes changed times back to the moments. Both
 * classes can write their lists to JSON.
 */
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.ViewModels.Schedule;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelmeTia.ViewModels
{
    public class SelectMomentsViewModel
    {
        private Models.UserDB.UserProduct _userProduct;

        /// <summary>
        /// Setting the product reruns Setup, which rebuilds Intakes and InitialChecks from the
        /// stored moments; reading just returns the stored product.
        /// </summary>
        public UserProduct UserProduct
        {
            get
            {
                return _userProduct;
            }
            set
            {
                Setup(value);
            }
        }

        public string Title => string.Format(AppResources.GettingStartedSetMomentTimeTitle, _userProduct.Title);
        public string MoreOptionsExplanation => string.Format(AppResources.GettingStartedMomentMoreOptionsExplanation, _userProduct.Title);
        /// <summary>
        /// Kept sorted by MinuteOfDay. InitialChecks holds, at the same index, whether that row was
        /// ticked when the list was built, and false for rows added through AddNewIntake.
        /// </summary>
        public List<SelectMomentIntakeModel> Intakes = new List<SelectMomentIntakeModel>();
        public List<bool> InitialChecks = new List<bool>();

        public SelectMomentsViewModel(UserProduct userProduct = null)
        {
            Setup(userProduct);
        }

        /// <summary>
        /// With a null product the rows are still built from every moment, but none is ticked.
        /// </summary>
        private void Setup(UserProduct userProduct = null)
        {
            _userProduct = userProduct;
            Intakes.Clear();
            InitialChecks.Clear();
            foreach (var moment in Moment.GetAll())
            {
                moment.LoadChild(MomentTable.Child.MomentDoses);
                var addMoment = false;
                // The moment is ticked as soon as one of its doses has a prescription for the
                // product, and the break skips loading the remaining prescriptions.
                foreach (var doses in moment.DosesOnMoment)
                {
                    doses.LoadChild(MomentDosesTable.Child.Prescription);
                    if (userProduct != null && doses.Prescription.UserProductId == userProduct.Id)
                    {
                        addMoment = true;
                        break;
                    }
                }
                // MinuteOfDay takes the first entry of TimeOfDay, so each moment needs at least
                // one, since First throws on an empty sequence. AmountOfMedicines stays null for a
                // moment without doses.
                var intake = new SelectMomentIntakeModel 
                { 
                    Name = moment.Name, 
                    MomentId = moment.Id,
                    ImageName = Enum.GetName(typeof(Models.Intakes.IconType), moment.Icon),
                    MinuteOfDay = moment.TimeOfDay.First(),
                    TimeString = moment.TimeString,
                    Checked = addMoment,
                    AmountOfMedicines = moment.DosesOnMoment.Count == 0 ? null : moment.AmountString                    
                };
                Intakes.Add(intake);
            }
            // OrderBy is stable, so moments with the same minute keep their loaded order. The
            // result is a new list object that replaces the one filled above.
            Intakes = Intakes.OrderBy(i => i.MinuteOfDay).ToList();

            // Filled only after sorting, so InitialChecks[i] lines up with Intakes[i].
            foreach(var intake in Intakes)
            {
                InitialChecks.Add(intake.Checked);
            }
        }

        /// <summary>
        /// Rereads minute and time text from each intake's Moment without re-sorting, so the list
        /// can fall out of MinuteOfDay order if a time moved.
        /// </summary>
        public void UpdateTimes()
        {
            foreach (var intake in Intakes)
            {
                intake.MinuteOfDay = intake.Moment.TimeOfDay.First();
                intake.TimeString = intake.Moment.TimeString;
            }
        }

        /// <returns>Index of added moment in list</returns>
        public int AddNewIntake(Moment moment)
        {
            var minute = moment.TimeOfDay.First();
            var newIntake = new SelectMomentIntakeModel
            {
                Name = moment.Name,
                MomentId = moment.Id,
                ImageName = Enum.GetName(typeof(Models.Intakes.IconType), moment.Icon),
                MinuteOfDay = minute,
                TimeString = moment.TimeString,
                Checked = true,
                AmountOfMedicines = moment.DosesOnMoment.Count == 0 ? null : moment.AmountString
            };

            // Inserts before the first row with a strictly later minute, so ties land after
            // existing rows: with minutes 420, 720 and 1080, a new 720 goes to index 2. The new
            // row is ticked while its InitialChecks entry is false.
            for (int i = 0; i < Intakes.Count; i++)
            {
                if (Intakes[i].MinuteOfDay > minute)
                {
                    Intakes.Insert(i, newIntake);
                    InitialChecks.Insert(i, false);
                    return i;
                }
            }

            // Reached when no row is later, including on an empty list, where index 0 is returned.
            var lastIndex = Intakes.Count;
            Intakes.Add(newIntake);
            InitialChecks.Add(false);
            return lastIndex;
        }

        public void ToggleChecked(int row)
        {
            Intakes[row].ToggleChecked();
        }

        public int NumRows => Intakes.Count;

        /// <summary>
        /// Reload must run before the lookup so that MomentData is filled. Each checked intake sets
        /// its moment's Amount to 1 and each unchecked one sets it to 0. Moments missing from
        /// MomentData are skipped, and Save persists the result.
        /// </summary>
        public async Task ProcessCheckedIntakes()
        {
            var viewmodel = new PrescriptionSetupViewModel(Services.ConstructorType.UserProduct, UserProduct.Id, null);

            await viewmodel.Reload();
            foreach (var intake in Intakes)
            {
                var momentData = viewmodel.MomentsSection.Content.MomentData.FirstOrDefault(m => m.MomentId == intake.MomentId);
                if (momentData != null)
                {
                    momentData.Amount = intake.Checked ? 1 : 0;
                }                
            }
            await viewmodel.Save();
        }

        public List<SelectMomentIntakeModel> CheckedIntakes => GetCheckedIntakes(onlyOfMedicine: true);

        public List<SelectMomentIntakeModel> CheckedIntakesOfAllMedicines => GetCheckedIntakes(onlyOfMedicine: false);

        /// <summary>
        /// With onlyOfMedicine the result is every ticked row; otherwise it is every row whose
        /// moment has at least one dose, ticked or not.
        /// </summary>
        private List<SelectMomentIntakeModel> GetCheckedIntakes(bool onlyOfMedicine)
        {
            if (onlyOfMedicine)
            {
                return Intakes.Where(i => i.Checked)?.ToList() ?? null;
            }

            return Intakes.Where(i => i.Moment.DosesOnMoment.Count > 0).ToList();
        }

        public string IntakesToJson()
        {
            return JsonConvert.SerializeObject(Intakes);
        }

        /// <summary>
        /// Only Intakes is replaced; InitialChecks keeps its current contents.
        /// </summary>
        public void SetIntakesFromJson(string json)
        {
            Intakes = JsonConvert.DeserializeObject<List<SelectMomentIntakeModel>>(json);
        }

        /// <summary>
        /// Built with a null product, so no row is ticked until UserProduct is set.
        /// </summary>
        public static SelectMomentsViewModel Instance = new SelectMomentsViewModel(null);
    }

    public class SetMomentTimeViewModel
    {
        /// <summary>
        /// The list passed to the constructor is kept, not copied, so edits made through
        /// UpdateViewModel show in the caller's list too.
        /// </summary>
        public List<SelectMomentIntakeModel> Intakes { get; set; }
        public List<PickerCellTimeModel> Times { get; set; }

        public string Title => AppResources.GettingStartedApproveMomentTimesTitle;

        public string SubTitle => AppResources.GettingStartedApproveMomentTimesSubTitle;

        public int NumRows => Intakes.Count;

        /// <summary>
        /// Times[i] starts as Intakes[i]'s minute of day split into hour and minute: 450 gives hour
        /// 7, minute 30.
        /// </summary>
        public SetMomentTimeViewModel(List<SelectMomentIntakeModel> intakes)
        {
            Intakes = intakes;
            Times = new List<PickerCellTimeModel>();
            foreach (var intake in intakes)
            {
                Times.Add(new PickerCellTimeModel
                {
                    Hour = intake.MinuteOfDay / 60,
                    Minute = intake.MinuteOfDay % 60,
                    TimeString = intake.TimeString
                });
            }
        }

        public void UpdateTimeAtRow(int row, PickerCellTimeModel timeModel)
        {
            Times[row] = timeModel;
        }

        /// <summary>
        /// Refreshes each row from its Moment. The picker time comes from the moment's Monday hour
        /// and minute, not from MinuteOfDay.
        /// </summary>
        public void UpdateViewModel()
        {
            for (int i = 0; i < Intakes.Count; i++)
            {
                var moment = Intakes[i].Moment;
                Intakes[i].Name = moment.Name;
                Intakes[i].ImageName = Enum.GetName(typeof(Models.Intakes.IconType), moment.Icon);
                Intakes[i].MinuteOfDay = moment.TimeOfDay.First();
                Intakes[i].TimeString = moment.TimeString;
                Times[i] = new PickerCellTimeModel
                {
                    Hour = moment.GetHour(Day.Monday),
                    Minute = moment.GetMinute(Day.Monday),
                    TimeString = moment.TimeString
                };
            }
        }

        /// <returns>Times changed?</returns>
        public async Task<bool> ProcessTimes()
        {
            // The work runs on a worker thread through Task.Run; timesChanged is captured by the
            // lambda and read after the await.
            bool timesChanged = false;
            var start = DateTime.Now.TimeOfDay.TotalMilliseconds;
            await Task.Run(() =>
                {
                    // A snapshot of the starting times, rebuilt from MinuteOfDay without
                    // TimeString, to compare against the picker values.
                    List<PickerCellTimeModel> initialTimes = new List<PickerCellTimeModel>();
                    foreach (var intake in Intakes)
                    {
                        initialTimes.Add(new PickerCellTimeModel
                        {
                            Hour = intake.MinuteOfDay / 60,
                            Minute = intake.MinuteOfDay % 60
                        });
                    }
                    // Walks Times by index into Intakes, so Intakes must be at least as long as
                    // Times.
                    for (int i = 0; i < Times.Count; i++)
                    {
                        var moment = Intakes[i].Moment;
                        var notificationsEnabledInitially = moment.NotificationsEnabled;
                        // Every moment gets notifications enabled. A moment whose time differs, by
                        // PickerCellTimeModel's !=, is retimed and saved; otherwise it is saved
                        // only when this step switched its notifications on.
                        moment.NotificationsEnabled = true;
                        if (initialTimes[i] != Times[i])
                        {
                            moment.SetTimeOfDay(Times[i].Hour, Times[i].Minute);
                            moment.Save();
                            timesChanged = true;
                        }
                        else if (notificationsEnabledInitially != moment.NotificationsEnabled)
                        {
                            moment.Save();
                        }
                    }
                    // Logs the elapsed milliseconds of the work.
                    Logger.Log(DateTime.Now.TimeOfDay.TotalMilliseconds - start);
                }
            );
            return timesChanged;
        }

        public string IntakesToJson()
        {
            return JsonConvert.SerializeObject(Intakes);
        }

        public string TimesToJson()
        {
            return JsonConvert.SerializeObject(Times);
        }

        public void SetTimesFromJson(string times)
        {
            Times = JsonConvert.DeserializeObject<List<PickerCellTimeModel>>(times);
        }
    }
}
