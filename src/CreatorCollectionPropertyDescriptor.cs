using System;
using System.ComponentModel;

namespace AVIndexer
{
    /// <summary>
    /// Exposes one element of a CreatorCollection as a property-grid row, named "#index" and
    /// labelled from 1.
    /// </summary>
    public class CreatorCollectionPropertyDescriptor : PropertyDescriptor
    {
        private Creation.CreatorCollection collection = null;
        /// <summary>
        /// Index is fixed at construction; if the collection shrinks, GetValue and PropertyType
        /// throw out of range.
        /// </summary>
        private int index = -1;

        public CreatorCollectionPropertyDescriptor(Creation.CreatorCollection coll, int idx)
            :
            base("#" + idx.ToString(), null)
        {
            this.collection = coll;
            this.index = idx;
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

        public override Type ComponentType
        {
            get
            {
                return this.collection.GetType();
            }
        }

        public override string DisplayName
        {
            get
            {
                return String.Format("Creatore {0}", index + 1);
            }
        }

        public override string Description
        {
            get
            {
                return "";
            }
        }

        public override object GetValue(object component)
        {
            return this.collection[index];
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override string Name
        {
            get { return "#" + index.ToString(); }
        }

        public override Type PropertyType
        {
            // The row type is that of the current element, so the grid picks its editor from the
            // runtime type.
            get { return this.collection[index].GetType(); }
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        /// <summary>
        /// Writes are ignored; edits only take effect through changes made on the returned element
        /// object itself.
        /// </summary>
        public override void SetValue(object component, object value)
        {
        }
    }
}
