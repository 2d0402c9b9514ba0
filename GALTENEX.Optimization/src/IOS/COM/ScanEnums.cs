namespace GALTENEX.Optimization.IOS.COM
{
    public enum ChatType
    {
    }

    public enum CalendarOrReminderType
    {
        Calendar,
        Reminder
    }
}
