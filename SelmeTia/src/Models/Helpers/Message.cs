/*
 * Carries one message card as read from JSON, with Json.NET mapping snake_case keys to fields.
 * ParsedCardType turns the raw kind string into a DashboardCardType when it names one. The
 * OrderStatus setter fills the date, content and originator text from an order status instead of
 * from JSON. Because Message is a struct, that setter changes only the copy it runs on.
 */
using System;
using Newtonsoft.Json;
using SelmeTia.Models.Dashboard;
using SelmeTia.Models.UserDB.Order;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public struct Message
        {
            [JsonProperty(PropertyName = "guid")]
            public String Guid;

            [JsonProperty(PropertyName = "title")]
            public String Title;

            [JsonProperty(PropertyName = "created_at")]
            public DateTime CreatedDate;

            [JsonProperty(PropertyName = "updated_at")]
            public DateTime UpdatedDate;

            [JsonProperty(PropertyName = "content")]
            public String Content;

            [JsonProperty(PropertyName = "content_json")]
            public String ContentJson;

            [JsonProperty(PropertyName = "originator")]
            public String OriginatorKey;

            [JsonProperty(PropertyName = "originator_text")]
            public String Originator;

            [JsonProperty(PropertyName = "has_history_order")]
            public bool HasOrder;

            [JsonProperty(PropertyName = "question")]
            public Question Question;

            [JsonProperty(PropertyName = "url")]
            public String Url;

            [JsonProperty(PropertyName = "icon_url")]
            public String IconUrl;

            [JsonProperty(PropertyName = "url_button_title")]
            public String UrlButtonTitle;

            [JsonProperty(PropertyName = "order_guid")]
            public String OrderGuid;

            [JsonProperty(PropertyName = "kind")]
            public String CardType;

            /// <summary>
            /// Parses CardType case-sensitively. A null, empty or unmatched kind gives null rather
            /// than throwing.
            /// </summary>
            [JsonIgnore]
            public DashboardCardType? ParsedCardType
            {
                get
                {
                    DashboardCardType cardType;
                    var success = Enum.TryParse<DashboardCardType>(CardType ?? "", out cardType);
                    if (success)
                    {
                        return cardType;
                    }

                    return null;
                }
            }

            [JsonIgnore]
            OrderStatus _orderStatus;
            [JsonIgnore]
            public OrderStatus OrderStatus
            {
                get { return _orderStatus; }
                // Copies the status date and text into CreatedDate and Content. It then looks up
                // the history item by HistoryId and puts that item's date into the localized
                // originator text, formatted as day, full month name and year in the current
                // culture.
                set
                {
                    _orderStatus = value;
                    CreatedDate = value.Date;
                    Content = value.Status;
                    var orderHistoryItem = OrderHistoryItem.Get(value.HistoryId);
                    Originator = string.Format(AppResources.OrderStatusMessageOriginator, orderHistoryItem.Date.ToString("d MMMM yyyy"));
                }
            }
        }
    }
}
