/*
 * Holds one contact property label with an id, a raw label name, a display name, a type and a
 * kind. The constructor is the only place these fields are set, and the getters expose them
 * read-only.
 */
using System;
using WUL.Localization;

namespace GALTENEX.Optimization.IOS {
    class ContactPropertyLabel : IContactPropertyLabel {
        int id;
        String labelName;
        String dispName;
        PropertyLabelType labelType;
        PropertyLabelKind kind;

        /// <summary>
        /// No argument is checked, so a null dispName makes both Name and ToString return null.
        /// </summary>
        public ContactPropertyLabel(int id, String labelName, String dispName, PropertyLabelType labelType, PropertyLabelKind kind) {
            this.id = id;
            this.labelName = labelName;
            this.dispName = dispName;
            this.labelType = labelType;
            this.kind = kind;
        }
        /// <summary>
        /// Converting this object to a string gives the display name, the same value as Name, not
        /// labelName.
        /// </summary>
        public override string ToString() {
            return dispName;
        }

        #region IContactPropertyLabel メンバー
        public int Id {
            get { return id; }
        }

        /// <summary>
        /// 表示名
        /// </summary>
        public string Name {
            get { return dispName; }
        }
        /// <summary>
        /// labelName属性
        /// </summary>
        public string LabelName {
            // Unlike Name, this returns the raw labelName value.
            get { return labelName; }
        }
        public PropertyLabelType LabelType {
            get {
                return labelType;
            }
        }

        public PropertyLabelKind Kind {
            get { return kind; }
        }

        #endregion
    }
}
