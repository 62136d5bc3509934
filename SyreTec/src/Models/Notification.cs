/*
 * Maps a notification JSON record that has Thai and English variants of its title, message and
 * link. It picks the variant to show and an icon path based on Type. The display properties
 * without JsonProperty attributes are matched by their own names during deserialization.
 */
using Newtonsoft.Json;
using System;

namespace SyreTec.Models
{
    public class Notification
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("title_th")]
        public string TitleTH { get; set; }

        [JsonProperty("title_en")]
        public string TitleEN { get; set; }

        [JsonProperty("message_th")]
        public string MessageTH { get; set; }

        [JsonProperty("message_en")]
        public string MessageEN { get; set; }

        [JsonProperty("updated")]
        public DateTime UpdateDate { get; set; }

        [JsonProperty("link_url_en")]
        public string LinkUrlEN { get; set; }

        [JsonProperty("link_url_th")]
        public string LinkUrlTH { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("start_date")]
        public DateTime? StartDate { get; set; }

        [JsonProperty("end_date")]
        public DateTime? EndDate { get; set; }

        [JsonProperty("created")]
        public DateTime CreateDate { get; set; }

        public string PhotoNoti { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string LinkVisible { get; set; }
        public string Url { get; set; }
        public string Date { get; set; }

        public string GetImageNoti()
        {
            // A null or unknown Type falls back to the news icon, the same as "news".
            switch (Type)
            {
                case "news":
                    return "Resources/noti_news.png";
                case "fix":
                    return "Resources/noti_fix.png";
                case "promotion":
                    return "Resources/noti_promotion.png";
                default:
                    return "Resources/noti_news.png";
            }
        }

        public string GetFormatDate()
        {
            // In a custom format string "/" becomes the current culture's date separator, so for
            // cultures that use "-" this replace turns the separators into spaces.
            return CreateDate.ToString("dd/MM/yyyy").Replace("-", " ");
        }

        /// <summary>
        /// isTH defaults to true, so a call with no argument gets the Thai text; GetMessage and
        /// GetLink follow the same rule.
        /// </summary>
        public string GetTitle(bool isTH = true)
        {
            if (isTH)
                return TitleTH;
            else
                return TitleEN;
        }

        public string GetMessage(bool isTH = true)
        {
            if (isTH)
                return MessageTH;
            else
                return MessageEN;
        }

        public string GetLink(bool isTH = true)
        {
            if (isTH)
                return LinkUrlTH;
            else
                return LinkUrlEN;
        }
    }
}
