/*
 * Defines the JSON-serialized pieces of a dashboard card: content items, stored inside the card's
 * content column, and buttons with a title and click URI. Content getters repair or default values
 * that may come back missing from JSON.
 */
using SelmeTia.ViewModels;
using Newtonsoft.Json;

namespace SelmeTia.Models.UserDB
{
	public class DashboardCardContent
	{
		public DashboardCardContentType ContentType { get; set; }

		public string Title { get; set; }
		public string Text { get; set; }
		public string Image { get; set; }
		public DashboardCardContentMedicine Medicine { get; set; }
		public bool Hidden { get; set; }

		public string State { get; set; }

		/// <summary>
		/// The private backing property is what JSON reads and writes under the public name; the
		/// getter swaps any null or wrongly sized array for two whites, and that replacement is
		/// kept.
		/// </summary>
		[JsonProperty(PropertyName = "BackgroundGradient")]
		private SelmeTiaColor[] _backgroundGradient { get; set; }
		[JsonIgnore]
		public SelmeTiaColor[] BackgroundGradient {
			get {
				//In the case something goes wrong with the serialized object. This will ensure that it always returns valid values to prevent the app from silently stopping the rendering (on android).
				if (_backgroundGradient == null || _backgroundGradient.Length != 2)
					_backgroundGradient = new SelmeTiaColor[2] { SelmeTiaColor.White, SelmeTiaColor.White };
				return _backgroundGradient;
			}
			set { _backgroundGradient = value; }
		}
		public bool Completed { get; set; }
		public bool Active { get; set; }
		public string CompletedRequirement { get; set; }

		public DashboardCardButton Button { get; set; }

		[JsonProperty(PropertyName = "TextStyle")]
		private SelmeTiaTextStyle _textStyle { get; set; }
		[JsonIgnore]
		public SelmeTiaTextStyle TextStyle {
			get {
				// Text without a style gets the body style, which is then kept; with no Text the
				// style stays null.
				if (_textStyle == null)
					if (Text != null)
						_textStyle = SelmeTiaTextStyle.BodyStyle();
				return _textStyle;
			}
			set { _textStyle = value; }
		}

		/// <summary>
		/// Not serialized, so it exists only in memory.
		/// </summary>
		[JsonIgnore]
		public float Height { get; set; }
	}

	public class DashboardCardButton
	{
		public DashboardCardButton(string title, string clickURI)
		{
			Title = title;
			ClickURI = clickURI;
		}

		public string Title { get; set; }
		public string ClickURI { get; set; }
	}
}
