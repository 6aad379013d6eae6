/*
 * Defines typed collections of LangText titles and Creator entries that a property grid can expand
 * into one row per element. Each collection keeps its items in CollectionBase, adds a typed Add,
 * Remove and read-only indexer, and raises its own validate event through OnValidate. The
 * ICustomTypeDescriptor members hand the work to TypeDescriptor's default lookup, with two
 * exceptions. GetPropertyOwner returns the collection itself. GetProperties builds one descriptor
 * per index from CustomPropertyDescriptors.cs. Those descriptors then read and write elements
 * through this indexer and the IList interface.
 */
using System;
using System.ComponentModel;
using System.Collections;

namespace AVIndexer
{
    public partial class Creation
	{
        #region Definizione delle collezioni "typed" e delle relative proprietà ICustomType
        /// <summary>
        /// The grid reaches this type through TitleCollectionConverter, whose expansion calls the
        /// GetProperties below.
        /// </summary>
        public class TitleCollection : CollectionBase, ICustomTypeDescriptor
        {
            public void Add(LangText langText)
            {
                // Going through List, not InnerList, makes CollectionBase call OnValidate before
                // the item is stored.
                List.Add(langText);
            }
            public void Remove(LangText langText)
            {
                List.Remove(langText);
            }
            /// <summary>
            /// Read-only: writes go through IList. An index at or past Count returns a new,
            /// unstored LangText instead of throwing. With two titles, index 2 gives a blank
            /// LangText, and changes to it are lost.
            /// </summary>
            public LangText this[int index]
            {
                get {
                    if (index < List.Count) return (LangText)this.List[index];
                    else return new LangText();
                }
            }
            /// <summary>
            /// Raised with empty EventArgs, so handlers get only the collection as sender, not the
            /// item being validated.
            /// </summary>
            public event EventHandler TitleCollectionValidate;
            /// <summary>
            /// CollectionBase calls this for add, insert, remove and indexed set. base.OnValidate
            /// throws ArgumentNullException for null, so the event fires only for non-null values.
            /// </summary>
            protected override void OnValidate(object value)
            {
                base.OnValidate(value);
                if (TitleCollectionValidate != null) TitleCollectionValidate(this, new EventArgs());
            }
            /// <summary>
            /// Passing true for noCustomTypeDesc makes TypeDescriptor skip this
            /// ICustomTypeDescriptor. Otherwise these calls would loop back into the same methods.
            /// </summary>
            public string GetClassName()
            {
                return TypeDescriptor.GetClassName(this, true);
            }
            public AttributeCollection GetAttributes()
            {
                return TypeDescriptor.GetAttributes(this, true);
            }
            public string GetComponentName()
            {
                return TypeDescriptor.GetComponentName(this, true);
            }
            public TypeConverter GetConverter()
            {
                return TypeDescriptor.GetConverter(this, true);
            }
            public EventDescriptor GetDefaultEvent()
            {
                return TypeDescriptor.GetDefaultEvent(this, true);
            }
            public PropertyDescriptor GetDefaultProperty()
            {
                return TypeDescriptor.GetDefaultProperty(this, true);
            }
            public object GetEditor(Type editorBaseType)
            {
                return TypeDescriptor.GetEditor(this, editorBaseType, true);
            }
            public EventDescriptorCollection GetEvents(Attribute[] attributes)
            {
                return TypeDescriptor.GetEvents(this, attributes, true);
            }
            public EventDescriptorCollection GetEvents()
            {
                return TypeDescriptor.GetEvents(this, true);
            }
            /// <summary>
            /// Returning the collection means descriptor GetValue and SetValue receive the
            /// collection as their component argument.
            /// </summary>
            public object GetPropertyOwner(PropertyDescriptor pd)
            {
                return this;
            }
            /// <summary>
            /// The attribute filter is ignored; the same per-element rows are returned either way.
            /// </summary>
            public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                return GetProperties();
            }
            /// <summary>
            /// Each descriptor captures its index when it is built. If elements are removed later,
            /// an old descriptor still points at that index, which may now hold a different title
            /// or be past the end. An empty collection yields no rows.
            /// </summary>
            public PropertyDescriptorCollection GetProperties()
            {
                // Create a collection object to hold property descriptors
                PropertyDescriptorCollection pds = new PropertyDescriptorCollection(null);

                // Iterate the list of titles
                for (int i = 0; i < List.Count; i++)
                {
                    // Create a property descriptor for the title item and add to the property descriptor collection
                    TitleCollectionPropertyDescriptor pd = new TitleCollectionPropertyDescriptor(this, i);
                    pds.Add(pd);
                }
                // return the property descriptor collection
                return pds;
            }
        }
        /// <summary>
        /// Same design as TitleCollection, holding Creator items and using
        /// CreatorCollectionPropertyDescriptor for its rows.
        /// </summary>
        public class CreatorCollection : CollectionBase, ICustomTypeDescriptor
        {
            public void Add(Creator creator)
            {
                List.Add(creator);
            }
            public void Remove(Creator creator)
            {
                List.Remove(creator);
            }
            public Creator this[int index]
            {
                get
                {
                    // Past the end, this yields a fresh, unstored Creator, as the title indexer
                    // does.
                    if (index < List.Count) return (Creator)this.List[index];
                    else return new Creator();
                }
            }
            public event EventHandler CreatorCollectionValidate;
            /// <summary>
            /// Fires only after base validation accepts a non-null value, on each add, insert,
            /// remove or set made through List.
            /// </summary>
            protected override void OnValidate(object value)
            {
                base.OnValidate(value);
                if (CreatorCollectionValidate != null) CreatorCollectionValidate(this, new EventArgs());
            }
            public string GetClassName()
            {
                return TypeDescriptor.GetClassName(this, true);
            }
            public AttributeCollection GetAttributes()
            {
                return TypeDescriptor.GetAttributes(this, true);
            }
            public string GetComponentName()
            {
                return TypeDescriptor.GetComponentName(this, true);
            }
            public TypeConverter GetConverter()
            {
                return TypeDescriptor.GetConverter(this, true);
            }
            public EventDescriptor GetDefaultEvent()
            {
                return TypeDescriptor.GetDefaultEvent(this, true);
            }
            public PropertyDescriptor GetDefaultProperty()
            {
                return TypeDescriptor.GetDefaultProperty(this, true);
            }
            public object GetEditor(Type editorBaseType)
            {
                return TypeDescriptor.GetEditor(this, editorBaseType, true);
            }
            public EventDescriptorCollection GetEvents(Attribute[] attributes)
            {
                return TypeDescriptor.GetEvents(this, attributes, true);
            }
            public EventDescriptorCollection GetEvents()
            {
                return TypeDescriptor.GetEvents(this, true);
            }
            public object GetPropertyOwner(PropertyDescriptor pd)
            {
                return this;
            }
            public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                return GetProperties();
            }
            /// <summary>
            /// One row per creator, indexed 0 to Count-1, built fresh on each call.
            /// </summary>
            public PropertyDescriptorCollection GetProperties()
            {
                // Create a collection object to hold property descriptors
                PropertyDescriptorCollection pds = new PropertyDescriptorCollection(null);

                // Iterate the list of creators
                for (int i = 0; i < List.Count; i++)
                {
                    // Create a property descriptor for the creator item and add to the property descriptor collection
                    CreatorCollectionPropertyDescriptor pd = new CreatorCollectionPropertyDescriptor(this, i);
                    pds.Add(pd);
                }
                // return the property descriptor collection
                return pds;
            }
        }
        #endregion

    }
}
