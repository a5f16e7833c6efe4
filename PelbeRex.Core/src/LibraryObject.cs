/*
 * Holds the common state of library objects: id, name, owner, description, read-only flag,
 * modification time, and the new, deleted, cut and child flags. Setting Owner, Description or
 * IsReadOnly, or calling SetName, adds a record to the Changes collection, which is created on
 * first use, and then raises PropertyChanged. The other flag setters and LastModified change only
 * their field. Empty owner and description values are stored as null. Disposal only marks the
 * object; Project overrides Dispose(bool) to dispose its data feeds before calling the base.
 */
using PelbeRex.Core;
using System;

namespace PelbeRex.Core
{
    public class LibraryObject : IDisposable
    {
        private readonly int m_ID;
        private string m_Name;
        private string m_Owner;
        private string m_Description;
        private bool m_IsReadOnly;
        private DateTime m_LastModified;
        private bool m_IsNew;
        private readonly Library m_Library;
        private bool m_IsDeleted;
        private bool m_IsCut;
        private bool m_IsChild;
        private bool m_Disposed;
        private TagCollection m_Tags;
        private ChangeRecordCollection m_Changes;
        private EventHandler<PropertyChangeEventArgs> m_PropertyChanged;

        private readonly LibraryObjectType m_ObjType;

        /// <summary>
        /// Subscriptions go to m_PropertyChanged, which OnPropertyChanged and OnReadOnlyChanged
        /// invoke directly.
        /// </summary>
        internal event EventHandler<PropertyChangeEventArgs> PropertyChanged
        {
            add
            {
                m_PropertyChanged += value;
            }

            remove
            {
                m_PropertyChanged -= value;
            }
        }

        /// <summary>
        /// Owner and description are stored as null when empty. The name is stored exactly as
        /// passed, so an empty name stays empty until SetName is called.
        /// </summary>
        internal LibraryObject(int id, string name, string owner, string description, bool isReadOnly, DateTime lastModified, Library library, LibraryObjectType objType)
        {
            m_ID = id;
            m_Name = name;
            m_Owner = (string.IsNullOrEmpty(owner) ? null : owner);
            m_Description = (string.IsNullOrEmpty(description) ? null : description);
            m_IsReadOnly = isReadOnly;
            m_LastModified = lastModified;
            m_Library = library;
            m_ObjType = objType;
        }

        /// <summary>
        /// The flag is set only when disposing is true; a call with false changes nothing. No other
        /// resource is released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_Disposed == false & disposing)
            {
                m_Disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool IsDisposed
        {
            get { return m_Disposed; }
            // The public setter writes the same flag that Dispose sets.
            set { m_Disposed = value; }
        }

        public override string ToString()
        {
            return m_Name;
        }

        public int Id
        {
            get { return m_ID; }
        }

        public string Name
        {
            get { return m_Name; }
        }

        internal string Owner
        {
            get { return m_Owner; }

            set
            {
                // The change is recorded and announced even when the new value equals the old one.
                m_Owner = (string.IsNullOrEmpty(value) ? null : value);
                OnPropertyChanged("Owner");
            }
        }

        internal string Description
        {
            get { return m_Description; }

            set
            {
                m_Description = (string.IsNullOrEmpty(value) ? null : value);
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Setting LastModified records no change and raises no event.
        /// </summary>
        internal DateTime LastModified { 
            get { return m_LastModified; } 
            set {  m_LastModified = value; }
        }

        internal bool IsReadOnly
        {
            get { return m_IsReadOnly; }

            set
            {
                m_IsReadOnly = value;
                OnReadOnlyChanged();
            }
        }

        /// <summary>
        /// Get the Session that owns this object.
        /// </summary>
        //---------------------------------------------------------------------------------
        public Session Session
        {
            get { return m_Library.Session; }
        }

        /// <summary>
        /// Get the Library that owns this object.
        /// </summary>
        //---------------------------------------------------------------------------------
        public Library Library
        {
            get { return m_Library; }
        }

        /// <summary>
        /// Returns true if the object is new to the library folder, but hasn't been saved yet.
        /// </summary>
        //---------------------------------------------------------------------------------
        public bool IsNew
        {
            get { return m_IsNew; }
        }

        /// <summary>
        /// Returns true if the object has been deleted in a library folder.
        /// </summary>
        //---------------------------------------------------------------------------------
        public bool IsDeleted
        {
            get { return m_IsDeleted; }
        }

        internal bool IsCut
        {
            get { return m_IsCut; }         
            set { m_IsCut = value; }
        }

        /// <summary>
        /// Gets the collection of changes for the object.
        /// </summary>
        //---------------------------------------------------------------------------------
        public ChangeRecordCollection Changes
        {
            get
            {
                // The collection is created on first read, so this getter never returns null.
                if (m_Changes == null)
                {
                    m_Changes = new ChangeRecordCollection();
                }

                return m_Changes;
            }
        }

        /// <summary>
        /// Gets the collection of tags for the object.
        /// </summary>
        //---------------------------------------------------------------------------------
        public TagCollection Tags
        {
            get
            {
                if (m_Tags == null)
                {
                    m_Tags = new TagCollection();
                }

                return m_Tags;
            }
        }

        /// <summary>
        /// Called when a property has changed.
        /// </summary>
        /// <param name="propertyName"></param>
        //---------------------------------------------------------------------------------
        protected internal virtual void OnPropertyChanged(string propertyName)
        {
            // The record is added before handlers run, so a handler already finds it in Changes.
            // With no subscribers, only the record is added.
            this.Changes.Add(new ChangeRecord(this, "Property Changed"));

            if ((m_PropertyChanged != null))
            {
                m_PropertyChanged(this, new PropertyChangeEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Called when the read-only property has changed.
        /// </summary>
        //---------------------------------------------------------------------------------
        protected internal virtual void OnReadOnlyChanged()
        {
            // The change is stored as a ReadOnlyChangeRecord, and the event carries the name
            // ReadOnly, not IsReadOnly.
            this.Changes.Add(new ReadOnlyChangeRecord(this, "Read Only"));

            if (m_PropertyChanged != null)
            {
                m_PropertyChanged(this, new PropertyChangeEventArgs("ReadOnly"));
            }
        }

        internal LibraryObjectType LibObjType
        {
            get { return m_ObjType; }
        }

        internal bool IsChild
        {
            get { return m_IsChild; }
            set { m_IsChild = value; }
        }

        /// <summary>
        /// Like SetIsDeleted, this writes the flag without recording a change or raising the event.
        /// </summary>
        internal void SetIsNew(bool value)
        {
            m_IsNew = value;
        }

        internal void SetIsDeleted(bool value)
        {
            m_IsDeleted = value;
        }

        /// <summary>
        /// Unlike the constructor, this stores an empty name as null before the change is recorded
        /// and announced under Name.
        /// </summary>
        internal virtual void SetName(string value)
        {
            m_Name = (string.IsNullOrEmpty(value) ? null : value);
            OnPropertyChanged("Name");
        }
    }
}
