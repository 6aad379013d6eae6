/*
 * Property descriptors that let a property grid show each element of a CreatorCollection or
 * TitleCollection as its own editable row. Each descriptor keeps the collection and a fixed index.
 * Reads go through the collection's typed indexer, while writes and resets go through IList, so
 * CollectionBase validation and the collection's validate event run. Labels and types are read
 * from the stored collection on every call, so they follow the current element.
 */
using System;
using System.ComponentModel;

namespace AVIndexer
{
    public class CreatorCollectionPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// The base name built here is replaced by the Name override below. The null attribute
        /// array leaves the attributes empty.
        /// </summary>
        public CreatorCollectionPropertyDescriptor
            (Creation.CreatorCollection coll, int idx) : base("#CreatorCollection" + idx.ToString(), null)
        {
            this.coll = coll;
            this.idx = idx;
        }

        public override AttributeCollection Attributes
        {
            get
            {
                return new AttributeCollection(null);
            }
        }
        public override bool CanResetValue(object component)
        {
            return true;
        }
        /// <summary>
        /// Matches the "Creazione" category of Creation's properties, so element rows group with
        /// them.
        /// </summary>
        public override string Category
        {
            get
            {
                return "Creazione";
            }
        }
        public override Type ComponentType
        {
            get
            {
                return coll.GetType();
            }
        }
        public override string Description
        {
            get
            {
                // The description is 0-based while Name is 1-based: index 0 gives "Creatore #0"
                // here and "Creatore #1" as Name.
                return "Creatore #" + idx;
            }
        }
        public override object GetValue(object component)
        {
            // Reads through the component argument, the collection handed over by
            // GetPropertyOwner, not through the stored coll.
            return ((Creation.CreatorCollection)component)[idx];
        }
        public override bool IsReadOnly
        {
            get { return false; }
        }
        public override string DisplayName
        {
            get
            {
                // The row label is the creator's name, chosen with the same person-first rule as
                // CreatorConverter.
                return (coll[idx].AsPerson != null ? coll[idx].AsPerson.ToString() : coll[idx].AsOrganization.Name);
            }
        }
        public override string Name
        {
            get
            {
                return "Creatore #" + (idx + 1);
            }
        }
        public override Type PropertyType
        {
            // The runtime type of the current element, looked up again on each call.
            get { return coll[idx].GetType(); }
        }
        public override void ResetValue(object component)
        {
            ((System.Collections.IList)component)[idx] = new Creator();
        }
        /// <summary>
        /// The cast rejects a non-Creator value with InvalidCastException before the list is
        /// touched.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            ((System.Collections.IList)component)[idx] = (Creator)value;
        }
        public override bool ShouldSerializeValue(object component)
        {
            // The check allows idx equal to Count, and the indexer then returns a fresh Creator.
            // Only one of AsOrganization and AsPerson is set, the other is null.
            return ((idx <= coll.Count) && !((coll[idx].AsOrganization == null || coll[idx].AsOrganization.Name == "") && (coll[idx].AsPerson == null || coll[idx].AsPerson.ToString() == "")));
        }


        /// <summary>
        /// Set once in the constructor; the descriptor never switches collections.
        /// </summary>
        private Creation.CreatorCollection coll;
        private int idx = 0;
    }
    /// <summary>
    /// Mirrors the creator descriptor for LangText titles.
    /// </summary>
    public class TitleCollectionPropertyDescriptor : PropertyDescriptor
    {
        public TitleCollectionPropertyDescriptor
            (Creation.TitleCollection coll, int idx) : base("#TitleCollection" + idx.ToString(), null)
        {
            this.coll = coll;
            this.idx = idx;
        }

        public override AttributeCollection Attributes
        {
            get
            {
                return new AttributeCollection(null);
            }
        }
        public override bool CanResetValue(object component)
        {
            return true;
        }
        public override string Category
        {
            get
            {
                return "Creazione";
            }
        }
        public override Type ComponentType
        {
            get
            {
                return coll.GetType();
            }
        }
        public override string Description
        {
            get
            {
                return "Titolo #" + idx;
            }
        }
        public override object GetValue(object component)
        {
            return ((Creation.TitleCollection)component)[idx];
        }
        public override bool IsReadOnly
        {
            get { return false; }
        }
        public override string DisplayName
        {
            get
            {
                // The label shows only the title text, without its language.
                return coll[idx].Text;
            }
        }
        public override string Name
        {
            get
            {
                // Index 0 gives "Nome #1".
                return "Nome #" + (idx + 1);
            }
        }
        public override Type PropertyType
        {
            get { return coll[idx].GetType(); }
        }
        public override void ResetValue(object component)
        {
            ((System.Collections.IList)component)[idx] = new LangText();
        }
        public override void SetValue(object component, object value)
        {
            ((System.Collections.IList)component)[idx] = (LangText)value;
        }
        public override bool ShouldSerializeValue(object component)
        {
            // A null Text does not equal "", so a title with null text still counts as worth
            // serializing; only an empty string returns false.
            return ((idx <= coll.Count) && !(coll[idx].Text == ""));
        }


        private Creation.TitleCollection coll;
        private int idx = 0;
    }
}
