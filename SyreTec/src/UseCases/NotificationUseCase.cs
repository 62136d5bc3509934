/*
 * Turns the notifications stored as JSON in application settings into Notification objects ready
 * for display. GetNotificationList deserializes the list and passes it to SetInitial. SetInitial
 * fills in each item's image, title, message, date, link visibility and URL, and the isTH flag
 * chooses which language's text is used.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using SyreTec.Models;
using SyreTec.Properties;

namespace SyreTec.UseCases
{
    public class NotificationUseCase
    {
        public NotificationUseCase()
        {
        }

        public List<Notification> GetNotificationList(bool isTH)
        {
            List<Notification> notificationList = JsonConvert.DeserializeObject<List<Notification>>(Settings.Default.Notifications);

            notificationList = SetInitial(notificationList, isTH);

            return notificationList;
        }

        public List<Notification> SetInitial(List<Notification> notificationList, bool isTH)
        {
            foreach (Notification notification in notificationList)
            {
                notification.PhotoNoti = notification.GetImageNoti();
                notification.Title = notification.GetTitle(isTH);
                notification.Message = notification.GetMessage(isTH);
                notification.Date = notification.GetFormatDate();
                // LinkVisible holds a Visibility name as text. It is "Hidden" when the link for
                // the chosen language is null or empty, and "Visible" otherwise.
                notification.LinkVisible = !string.IsNullOrEmpty(notification.GetLink(isTH)) ? "Visible" : "Hidden";
                notification.Url = notification.GetLink(isTH);
            }

            return notificationList;
        }
    }
}
