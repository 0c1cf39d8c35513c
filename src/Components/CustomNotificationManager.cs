/*
 * Keeps a persistent list of read notification messages in MAUI Preferences under the
 * "ScuolaMobile" shared name: a count at "new_n_read_notification" and one entry per key
 * "new_read_notification_0" up to count minus one. Reads rebuild the array from the count, the
 * check scans it for an exact string match, adding appends at the next index, and clearing removes
 * every indexed key before resetting the count.
 */
namespace ScuolaMobile.Components;

public class CustomNotificationManager
{
    // new_n_read_notification è il numero delle notifiche che sono state lette

    private static int getNumberOfNotificationsReaded()
    {
        return Preferences.Default.Get<int>("new_n_read_notification", 0, "ScuolaMobile");
    }

    private static void setNumberOfNotificationsReaded(int n)
    {
        Preferences.Default.Set("new_n_read_notification", n, "ScuolaMobile");
    }

    public static string[] getListOfReadedNotifications()
    {
        var numberOfReadedNotifications = getNumberOfNotificationsReaded();
        var list = new string[numberOfReadedNotifications];
        for (int i = 0; i < numberOfReadedNotifications; i++)
        {
            // An index with no stored entry comes back as an empty string.
            list[i] = Preferences.Default.Get<string>("new_read_notification_" + i, "", "ScuolaMobile");
        }
        return list;
    }

    public static bool checkIfNotificationWasAlreadyRead(string message)
    {
        var currentListOfReadedNotifications = getListOfReadedNotifications();
        foreach (var readedNotification in currentListOfReadedNotifications)
        {
            if (readedNotification == message)
            {
                return true;
            }
        }
        return false;
    }

    public static void addNotificationoToReaded(string notification)
    {
        // aggiunge notifica alle delle notifiche lette
        int readedNotifications = getNumberOfNotificationsReaded();
        // With a count of 2 the entries sit at _0 and _1, so this writes _2 and the count then
        // becomes 3; no duplicate check is made.
        Preferences.Default.Set("new_read_notification_" + readedNotifications, notification, "ScuolaMobile");
        setNumberOfNotificationsReaded(readedNotifications + 1);
    }

    public static void clearReadedNotifications()
    {
        var numberOfReadedNotifications = getNumberOfNotificationsReaded();
        for (int i = 0; i < numberOfReadedNotifications; i++)
        {
            Preferences.Default.Remove("new_read_notification_" + i, "ScuolaMobile");
        }
        setNumberOfNotificationsReaded(0);
    }
}
