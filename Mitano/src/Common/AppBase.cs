using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

namespace Mitano.Common
{
    /// <summary>
    /// Configuration base class
    /// </summary>
    [Serializable]
    public abstract class AppBase : MarshalByRefObject, ICloneable
    {
        /// <summary>
        /// Copy for cancel 
        /// </summary>
        private AppBase copy;

        /// <summary>
        /// Indicates that this object has been modified
        /// </summary>
        public event EventHandler Dirty;

        /// <summary>
        /// Indicates that this object has finished it's edit cycle (optional usage) 
        /// </summary>
        public event EventHandler EditFinished;

        /// <summary>
        /// Tells if this is a cache object
        /// </summary>
        [XmlIgnore()]
        [Browsable(false)]
        public bool IsCache { get; set; }

        private bool isDirty = false;

        /// <summary>
        /// Indicates if the current is dirty or not
        /// </summary>
        [XmlIgnore()]
        public virtual bool IsDirty
        {
            get 
            { 
                return isDirty; 
            }
            set
            {
                // Only a change from false to true raises Dirty, so it fires once per dirty
                // period. Clearing the flag never raises it.
                if (isDirty == value) { return; }
                isDirty = value;
                if (isDirty && Dirty != null) { Dirty(this, new EventArgs()); }
            }
        }

        /// <summary>
        /// Copy this object to another
        /// </summary>
        /// <param name="Destination">The destination object or null to have one created.</param>
        /// <returns>The copy</returns>
        public virtual AppBase CopyTo(AppBase Destination)
        {
            Type type;
            if (Destination == null)
            {
                type = this.GetType();
                // The runtime type needs a public parameterless constructor. The new object is
                // flagged IsCache so it can be told apart from a live one. This base copies no
                // fields; overrides copy theirs onto the returned Destination.
                Destination = (AppBase) Activator.CreateInstance(type);
                Destination.IsCache = true;
            }
            return Destination;
        }

        /// <summary>
        /// Begin an edit, used so that a cancel will restore the vaules
        /// </summary>
        public void BeginEdit()
        {
            // The snapshot holds only what the CopyTo override copies, so CancelEdit can restore
            // only those values.
            copy = CopyTo(null);
        }

        /// <summary>
        /// Cancel the last edit
        /// </summary>
        public void CancelEdit()
        {
            // Without a prior BeginEdit, or on a second cancel, copy is null and nothing is
            // restored.
            if (copy != null) { copy.CopyTo(this); }
            copy = null;
        }

        /// <summary>
        /// End an edit, indicating the edit is complete (and final)
        /// </summary>
        public void EndEdit()
        {
            copy = null;
            // isDirty is not cleared here, so EditFinished fires on every EndEdit once the object
            // has ever been dirty.
            if (isDirty && EditFinished != null) { EditFinished(this, new EventArgs()); }
        }

        /// <summary>
        /// Creates a clone of this object by serializing (deep clone)
        /// </summary>
        public object Clone()
        {
            return CloneObject(this);
        }

        /// <summary>
        /// Creates a clone of an object (needs to be serializable)
        /// </summary>
        public static object CloneObject(object obj)
        {
            object newObj;
            BinaryFormatter bf;
            MemoryStream ms;

            using (ms = new MemoryStream())
            {
                // The Clone context lets serialization callbacks tell a clone from persistence.
                // Every object in the graph must be [Serializable] or Serialize throws.
                bf = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.Clone));
                bf.Serialize(ms, obj);
                // Rewind, because Deserialize reads from the current position, which is the end
                // after Serialize.
                ms.Seek(0, 0);
                newObj = bf.Deserialize(ms);
            }

            return newObj;
        }

        /// <summary>
        /// Called when the build is completed
        /// </summary>
        /// <param name="IsNew">True if new object</param>
        public virtual void BuildCompleted(bool IsNew)
        {
        }

        /// <summary>
        /// Called once the object is loaded
        /// </summary>
        public virtual void Loaded()
        {
            // Writes the field directly, bypassing any IsDirty override and its events, so a
            // freshly loaded object starts clean.
            isDirty = false;
        }
    }
}
