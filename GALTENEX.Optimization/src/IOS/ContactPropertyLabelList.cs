/*
 * Translates contact label kinds between the ContactLabelType enum and two string forms, and keeps
 * a list of label entries grouped by property category. The four static tables are filled once in
 * the type initializer and serve only the static lookups, which fall back to Other on unknown
 * input. Each instance starts with the preset labels added by the constructor; callers then look
 * labels up by numeric id and category or by name, and CheckAdd appends user-defined labels named
 * by text. Category and kind are tested as bit flags in the name lookup and GetLabels, but by
 * exact equality in the id-based lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Localization = WUL.Localization;

namespace GALTENEX.Optimization.IOS {
    class ContactPropertyLabelList : List<IContactPropertyLabel>, IContactPropertyLabelList {
        /// <summary>
        /// Enum-to-text table for the first string form; some entries are plain words and others
        /// use the bracketed form, and Radio has no entry here.
        /// </summary>
        static private Dictionary<ContactLabelType, String> labelType2String = new Dictionary<ContactLabelType, String>();
        /// <summary>
        /// Reverse of labelType2String, built from it in the type initializer, so every text value
        /// there must be distinct or Dictionary.Add throws.
        /// </summary>
        static private Dictionary<String, ContactLabelType> string2LabelType = new Dictionary<String, ContactLabelType>();
        /// <summary>
        /// Enum-to-text table for the second string form, named with a db prefix; it has Radio but
        /// no iPhone or instant-messaging entries.
        /// </summary>
        static private Dictionary<ContactLabelType, String> db_labelType2String = new Dictionary<ContactLabelType, String>();
        static private Dictionary<String, ContactLabelType> db_string2LabelType = new Dictionary<String, ContactLabelType>();
        /// <summary>
        /// Runs once before first use of the type; each reverse table is built by walking its
        /// forward table, so forward entries must be added first.
        /// </summary>
        static ContactPropertyLabelList() {

            labelType2String.Add(ContactLabelType.Other, "other");
            labelType2String.Add(ContactLabelType.Home, "home");
            labelType2String.Add(ContactLabelType.Work, "work");
            labelType2String.Add(ContactLabelType.Mobile, "mobile");
            labelType2String.Add(ContactLabelType.Main, "main");
            labelType2String.Add(ContactLabelType.Homefax, "home fax");
            labelType2String.Add(ContactLabelType.Workfax, "work fax");
            labelType2String.Add(ContactLabelType.Otherfax, "_$!<OtherFAX>!$_");
            labelType2String.Add(ContactLabelType.Pager, "pager");
            labelType2String.Add(ContactLabelType.HomePage, "home page");
            labelType2String.Add(ContactLabelType.Anniversary, "anniversary");
            labelType2String.Add(ContactLabelType.AIM, "aim");
            labelType2String.Add(ContactLabelType.MSN, "msn");
            labelType2String.Add(ContactLabelType.Yahoo, "yahoo");
            labelType2String.Add(ContactLabelType.ICQ, "icq");
            labelType2String.Add(ContactLabelType.Jabber, "jabber");
            labelType2String.Add(ContactLabelType.iPhone, "iPhone");
            labelType2String.Add(ContactLabelType.AssistantPhone, "_$!<AssistantPhone>!$_");

            // Inverting with Add rather than the indexer makes a duplicate text value fail here
            // instead of silently overwriting an earlier kind.
            foreach (KeyValuePair<ContactLabelType, String> kvp in labelType2String) {
                string2LabelType.Add(kvp.Value, kvp.Key);
            }

            db_labelType2String.Add(ContactLabelType.Other, "Other");
            db_labelType2String.Add(ContactLabelType.Home, "Home");
            db_labelType2String.Add(ContactLabelType.Work, "Work");
            db_labelType2String.Add(ContactLabelType.Mobile, "Mobile");
            db_labelType2String.Add(ContactLabelType.Main, "Main");
            db_labelType2String.Add(ContactLabelType.Homefax, "HomeFAX");
            db_labelType2String.Add(ContactLabelType.Workfax, "WorkFAX");
            db_labelType2String.Add(ContactLabelType.Otherfax, "OtherFAX");
            db_labelType2String.Add(ContactLabelType.Pager, "Pager");
            db_labelType2String.Add(ContactLabelType.HomePage, "HomePage");
            db_labelType2String.Add(ContactLabelType.Anniversary, "Anniversary");
            db_labelType2String.Add(ContactLabelType.AssistantPhone, "AssistantPhone");
            db_labelType2String.Add(ContactLabelType.Radio, "Radio");


            foreach (KeyValuePair<ContactLabelType, String> kvp in db_labelType2String) {
                db_string2LabelType.Add(kvp.Value, kvp.Key);
            }

        }
        /// <summary>
        /// Case-sensitive match against the first string form; for example "home fax" gives
        /// Homefax, but "Home" is not a key and gives Other, as does any unknown text.
        /// </summary>
        static public ContactLabelType GetLabelType(string type) {
            ContactLabelType labelType;
            if (string2LabelType.TryGetValue(type, out labelType)) {
                return labelType;
            }
            return ContactLabelType.Other;
        }
        /// <summary>
        /// Same lookup against the second table, so "HomeFAX" gives Homefax while "home fax" gives
        /// Other.
        /// </summary>
        static public ContactLabelType DBGetLabelType(string type) {
            ContactLabelType labelType;
            if (db_string2LabelType.TryGetValue(type, out labelType)) {
                return labelType;
            }
            return ContactLabelType.Other;
        }
        /// <summary>
        /// Reverse direction; a kind with no entry, such as Radio, comes back as the text stored
        /// for Other.
        /// </summary>
        static public String GetLabelType(ContactLabelType type) {
            String name;
            if (labelType2String.TryGetValue(type, out name)) {
                return name;
            }
            return labelType2String[ContactLabelType.Other];
        }
        /// <summary>
        /// Adds the preset entries category by category, all of Preset kind through the
        /// four-argument Add; the same id appears once per category it belongs to, so lookups by id
        /// alone would be ambiguous without a category.
        /// </summary>
        public ContactPropertyLabelList() {


            Add((int)ContactLabelType.Home, "Home", Localization.ML.GetText("INF_Home", "Home"), PropertyLabelType.Number);
            Add((int)ContactLabelType.Mobile, "Mobile", Localization.ML.GetText("INF_Mobile", "Mobile"), PropertyLabelType.Number);
            Add((int)ContactLabelType.Work, "Work", Localization.ML.GetText("INF_Work", "Work"), PropertyLabelType.Number);
            Add((int)ContactLabelType.Workfax, "Work Fax", Localization.ML.GetText("INF_WorkFax", "Work Fax"), PropertyLabelType.Number);
            Add((int)ContactLabelType.Homefax, "Home Fax", Localization.ML.GetText("INF_HomeFax", "Home Fax"), PropertyLabelType.Number);
            Add((int)ContactLabelType.Otherfax, "Other Fax", Localization.ML.GetText("INF_OtherFax", "Other Fax"), PropertyLabelType.Number);
            Add((int)ContactLabelType.Pager, "Pager", Localization.ML.GetText("INF_Pager", "Pager"), PropertyLabelType.Number);
            Add((int)ContactLabelType.Other, "Other", Localization.ML.GetText("INF_Other", "Other"), PropertyLabelType.Number);
            Add((int)ContactLabelType.Main, "Main", Localization.ML.GetText("INF_Main", "Main"), PropertyLabelType.Number);
            Add((int)ContactLabelType.iPhone, "iPhone", Localization.ML.GetText("INF_iPhone", "iPhone"), PropertyLabelType.Number);
            Add((int)ContactLabelType.Radio, "Radio", Localization.ML.GetText("INF_Radio", "Radio"), PropertyLabelType.Number);
            Add((int)ContactLabelType.AssistantPhone, "AssistantPhone", Localization.ML.GetText("INF_AssistantPhone", "AssistantPhone"), PropertyLabelType.Number);



            Add((int)ContactLabelType.Home, "Home", Localization.ML.GetText("INF_Home", "Home"), PropertyLabelType.Email);
            Add((int)ContactLabelType.Work, "Work", Localization.ML.GetText("INF_Work", "Work"), PropertyLabelType.Email);
            Add((int)ContactLabelType.Other, "Other", Localization.ML.GetText("INF_Other", "Other"), PropertyLabelType.Email);
            Add((int)ContactLabelType.AssistantPhone, "AssistantPhone", Localization.ML.GetText("INF_AssistantPhone", "AssistantPhone"), PropertyLabelType.Email);


            Add((int)ContactLabelType.Home, "Home", Localization.ML.GetText("INF_Home", "Home"), PropertyLabelType.WebSites);
            Add((int)ContactLabelType.Work, "Work", Localization.ML.GetText("INF_Work", "Work"), PropertyLabelType.WebSites);
            Add((int)ContactLabelType.HomePage, "Home Page", Localization.ML.GetText("INF_HomePage", "Home Page"), PropertyLabelType.WebSites);
            Add((int)ContactLabelType.Other, "Other", Localization.ML.GetText("INF_Other", "Other"), PropertyLabelType.WebSites);
            Add((int)ContactLabelType.AssistantPhone, "AssistantPhone", Localization.ML.GetText("INF_AssistantPhone", "AssistantPhone"), PropertyLabelType.WebSites);



            Add((int)ContactLabelType.Anniversary, "Anniversary", Localization.ML.GetText("INF_Anniversary", "Anniversary"), PropertyLabelType.Dates);
            // This entry's id is given as a plain number rather than taken from ContactLabelType.
            Add(11, "Birthday", Localization.ML.GetText("INF_Birthday", "Birthday"), PropertyLabelType.Dates);
            Add((int)ContactLabelType.Other, "Other", Localization.ML.GetText("INF_Other", "Other"), PropertyLabelType.Dates);
            Add((int)ContactLabelType.AssistantPhone, "AssistantPhone", Localization.ML.GetText("INF_AssistantPhone", "AssistantPhone"), PropertyLabelType.Dates);


            Add((int)ContactLabelType.Home, "Home", Localization.ML.GetText("INF_Home", "Home"), PropertyLabelType.Address);
            Add((int)ContactLabelType.Work, "Work", Localization.ML.GetText("INF_Work", "Work"), PropertyLabelType.Address);
            Add((int)ContactLabelType.Other, "Other", Localization.ML.GetText("INF_Other", "Other"), PropertyLabelType.Address);
            Add((int)ContactLabelType.AssistantPhone, "AssistantPhone", Localization.ML.GetText("INF_AssistantPhone", "AssistantPhone"), PropertyLabelType.Address);


            Add((int)ContactLabelType.Home, "Home", Localization.ML.GetText("INF_Home", "Home"), PropertyLabelType.Im);
            Add((int)ContactLabelType.Work, "Work", Localization.ML.GetText("INF_Work", "Work"), PropertyLabelType.Im);
            Add((int)ContactLabelType.Other, "Other", Localization.ML.GetText("INF_Other", "Other"), PropertyLabelType.Im);
            Add((int)ContactLabelType.AssistantPhone, "AssistantPhone", Localization.ML.GetText("INF_AssistantPhone", "AssistantPhone"), PropertyLabelType.Im);

            Add((int)ContactLabelType.AIM, "AIM", Localization.ML.GetText("INF_AIM", "AIM"), PropertyLabelType.IMProviders);
            Add((int)ContactLabelType.MSN, "MSN", Localization.ML.GetText("INF_MSN", "MSN"), PropertyLabelType.IMProviders);
            Add((int)ContactLabelType.Yahoo, "Yahoo", Localization.ML.GetText("INF_Yahoo", "Yahoo"), PropertyLabelType.IMProviders);
            Add((int)ContactLabelType.ICQ, "ICQ", Localization.ML.GetText("INF_ICQ", "ICQ"), PropertyLabelType.IMProviders);
            Add((int)ContactLabelType.Jabber, "Jabber", Localization.ML.GetText("INF_Jabber", "Jabber"), PropertyLabelType.IMProviders);

            Add((int)ContactLabelType.Work, "Work", Localization.ML.GetText("INF_Work", "Work"), PropertyLabelType.Organization);
        }


        /// <summary>
        /// Creates the entry, appends it to the end of this list and returns it; nothing checks for
        /// an existing entry with the same id, name or category.
        /// </summary>
        public ContactPropertyLabel Add(int id, String labelName, String dispName
            , PropertyLabelType labelType, PropertyLabelKind kind) {
            ContactPropertyLabel label = new ContactPropertyLabel(id, labelName, dispName, labelType, kind);
            this.Add(label);
            return label;
        }
        #region IContactPropertyLabelList メンバー
        /// <summary>
        /// Interface form of Add; it delegates to the public overload so both paths append the same
        /// kind of object.
        /// </summary>
        IContactPropertyLabel IContactPropertyLabelList.Add(int id, String labelName, String dispName
            , PropertyLabelType labelType, PropertyLabelKind kind) {
            return this.Add(id, labelName, dispName, labelType, kind) as IContactPropertyLabel;
        }
        #endregion

        /// <summary>
        /// Shortcut used by the constructor; every label added through it is a Preset.
        /// </summary>
        public ContactPropertyLabel Add(int id, String labelName, String dispName, PropertyLabelType labelType) {
            return Add(id, labelName, dispName, labelType, PropertyLabelKind.Preset);
        }

        /// <summary>
        /// Returns the first entry in list order whose category and kind share at least one flag
        /// with the arguments and whose LabelName equals name ignoring case; null when none match.
        /// </summary>
        public IContactPropertyLabel Find(string name, PropertyLabelType type, PropertyLabelKind kind) {
            foreach (IContactPropertyLabel v in this) {
                // Bitwise tests let callers pass a combined mask such as PropertyLabelType.All to
                // match across categories.
                if ((v.LabelType & type) != 0
                    && (v.Kind & kind) != 0
                    && String.Compare(name, v.LabelName, true) == 0) {
                    return v;
                }
            }
            return null;
        }
        /// <summary>
        /// Convenience overload that passes PropertyLabelType.All as the category.
        /// </summary>
        public IContactPropertyLabel CheckAdd(String idName) {
            return CheckAdd(idName, PropertyLabelType.All);
        }
        /// <summary>
        /// Returns null for null, empty or integer text, so only non-numeric names can create
        /// entries; for example "Gym" is looked up among User labels and, if absent, added with id
        /// 0, name and display name "Gym" and category All, and a later call with "gym" finds that
        /// same entry because the name match ignores case.
        /// </summary>
        public IContactPropertyLabel CheckAdd(String idName, PropertyLabelType labelType) {
            int value = 0;
            if (!string.IsNullOrEmpty(idName) && !int.TryParse(idName, out value)) {
                IContactPropertyLabel label = Find(idName, PropertyLabelType.All, PropertyLabelKind.User);
                if (label == null) {
                    // value is 0 here because the failed TryParse above leaves it at its default,
                    // so every user label gets id 0.
                    label = Add(value, idName, idName, PropertyLabelType.All, PropertyLabelKind.User);
                }
                return label;
            }
            return null;
        }

        /// <summary>
        /// Unlike the name lookup, the category must be equal, not merely overlap; user labels
        /// stored with category All are only found when All is passed.
        /// </summary>
        public IContactPropertyLabel Find(int id, PropertyLabelType type) {
            foreach (IContactPropertyLabel v in this) {
                if (v.Id == id && v.LabelType == type) {
                    return v;
                }
            }
            return null;
        }
        /// <summary>
        /// Text that parses as an integer is treated as an id within the given category, for
        /// example "3" becomes Find(3, type); any other text is checked only against user-defined
        /// labels across all categories.
        /// </summary>
        public IContactPropertyLabel Find(string idName, PropertyLabelType type) {
            int value;
            if (Int32.TryParse(idName, out value)) {
                return Find(value, type);
            }
            //ユーザー定義の可能性を確認
            return Find(idName, PropertyLabelType.All, PropertyLabelKind.User);
        }
        /// <summary>
        /// Same exact id and category match as Find(int, ...), but returns the entry's Name, or an
        /// empty string when nothing matches.
        /// </summary>
        public String GetLabelName(int id, PropertyLabelType type) {
            foreach (IContactPropertyLabel v in this) {
                if (v.Id == id && v.LabelType == type) {
                    return v.Name;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Collects every entry whose category shares a flag with type, keeping list order, into a
        /// new array; an empty array results when none match.
        /// </summary>
        public IContactPropertyLabel[] GetLabels(PropertyLabelType type) {
            List<IContactPropertyLabel> labels = new List<IContactPropertyLabel>();
            foreach(IContactPropertyLabel prop in this) {
                if ((prop.LabelType & type) != 0) {
                    labels.Add(prop);
                }
            }
            return labels.ToArray();
        }
    }
}
