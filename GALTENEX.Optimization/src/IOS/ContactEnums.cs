using System;

namespace GALTENEX.Optimization.IOS
{
    public enum AccountKind
    {
        Unknown,
        Local,
        iCloud,
        Exchange,
        Google,
        Yahoo,
        Aol,
        Facebook
    }

    /// <summary>
    /// Label of a contact property, stored in the address book as its number.
    /// </summary>
    public enum ContactLabelType
    {
        Other = 0,
        Unknown = Other,
        Home = 1,
        Work = 2,
        Mobile = 3,
        Main = 4,
        Homefax = 5,
        Workfax = 6,
        Otherfax = 7,
        Pager = 8,
        HomePage = 9,
        Anniversary = 10,
        AIM = 12,
        MSN = 13,
        Yahoo = 14,
        ICQ = 15,
        Jabber = 16,
        iPhone = 17,
        AssistantPhone = 18,
        Radio = 19
    }

    [Flags]
    public enum PropertyLabelType
    {
        Number = 1,
        Email = 2,
        WebSites = 4,
        Dates = 8,
        Address = 16,
        Im = 32,
        IMProviders = 64,
        Organization = 128,
        All = Number | Email | WebSites | Dates | Address | Im | IMProviders | Organization
    }

    [Flags]
    public enum PropertyLabelKind
    {
        Preset = 1,
        User = 2
    }

    public enum SelectDataKind
    {
        All,
        ExcepectLocal,
        OnlyLocal
    }
}
