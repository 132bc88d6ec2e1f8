using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SelmeTia.Models.UserDB
{
	/// <summary>
	/// A medicine of an intake card: it refers to the <see cref="Models.UserDB.IntakeHistoryProduct"/> whose taken state the card shows.
	/// </summary>
	public class DashboardCardContentMedicine
	{
		/// <summary>
		/// Stored as a number in the content JSON, so member order matters. Unknown also marks a
		/// history product that no longer exists.
		/// </summary>
		public enum MedicineTakenState
		{
			Unknown,
			NotTaken,
			Taken,
			Canceled,
			Default,
			Reminded
		}

		public string IntakeHistoryProductId { get; set; }
		public string Title { get; set; }
		public string Subtitle { get; set; }
		public string Color { get; set; }
		public MedicineTakenState TakenState { get; set; }
		public bool CanChangeTaken { get; set; } = true;

		private IntakeHistoryProduct _intakeHistoryProduct;
		[JsonIgnore]
		public IntakeHistoryProduct IntakeHistoryProduct
		{
			get
			{
				// Loaded by Id on first access and cached. The setter keeps IntakeHistoryProductId
				// in step, and null clears both.
				if (_intakeHistoryProduct == null && IntakeHistoryProductId != null)
					_intakeHistoryProduct = SynchedBase<IntakeHistoryProduct, IntakeHistoryProductTable, IntakeHistoryProductTable.Child>.Get(IntakeHistoryProductId);
				return _intakeHistoryProduct;
			}
			set
			{
				_intakeHistoryProduct = value;
				IntakeHistoryProductId = value?.Id;
			}
		}

		/// <summary>
		/// Reads the taken state of the history product again; Unknown when it no longer exists.
		/// </summary>
		public async Task LoadTakenStateAsync()
		{
			// Without an Id, the cached product, possibly null, is used as it is.
			if (IntakeHistoryProductId != null)
				_intakeHistoryProduct = await SynchedBase<IntakeHistoryProduct, IntakeHistoryProductTable, IntakeHistoryProductTable.Child>.GetAsync(IntakeHistoryProductId).ConfigureAwait(false);

			var product = _intakeHistoryProduct;
			if (product == null)
				TakenState = MedicineTakenState.Unknown;
			else if (product.Taken)
				TakenState = MedicineTakenState.Taken;
			else if (product.NotTaken)
				TakenState = MedicineTakenState.NotTaken;
			else
				TakenState = MedicineTakenState.Default;
		}
	}
}
