using System;
using System.Collections;
using System.Collections.Generic;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;


namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Wrapper around IServerElementPropertyCollection for Tfs.
    /// </summary>
    class ServerElementPropertyCollection : IServerElementPropertyCollection
    {
        private Torrarix.TfsClients.Api.IFieldCollection mFields;
        private Dictionary<string, IServerElementProperty> mInternalList;
        
        /// <summary>
        /// Constructor.       
        /// </summary>
        /// <param name="fields">Any collection of Field object (used in Tfs).</param>
        internal ServerElementPropertyCollection(Torrarix.TfsClients.Api.IFieldCollection fields)
        {
            mFields = fields;
                  
            mInternalList = new Dictionary<string, IServerElementProperty>();         
        }

        /// <summary>
        /// Returns a property with the given <paramref name="name"/> if present otherwise returns null.
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <returns>The requested property</returns>
        public IServerElementProperty this[string name]
        {
            get
            {
                IServerElementProperty serverElementProperty = null;

                try
                {
                    // Lookups read from a copy of the cache, while additions take a lock on the
                    // cache itself.
                    Dictionary<string, IServerElementProperty> dict = new Dictionary<string, IServerElementProperty>(mInternalList);

                    // Cache keys are lower-cased, so "Title" and "title" share one entry, but the
                    // server lookup below uses the name as given.
                    if (dict.ContainsKey(name.ToLower()))
                    {
                        serverElementProperty = dict[name.ToLower()];
                    }
                    else
                    {

                        Torrarix.TfsClients.Api.IField mInstance = mFields[name];

                        if (mInstance != null)
                        {
                            IServerElementProperty wrapper = new ServerElementProperty(mInstance);

                            lock (mInternalList)
                            {
                                // Add throws if another thread cached the same name between the
                                // check and here; the catch below logs it and the getter returns
                                // null.
                                mInternalList.Add(name.ToLower(), wrapper);
                            }

                            serverElementProperty = wrapper;
                        }
                    } 
                }
                catch (Exception ex)
                {
                    PersistenceUtility.Log(LogLevel.Error, ex);
                }
                return serverElementProperty;
            }
        }

        /// <summary>
        /// Returns true, when the property with the given <paramref name="value"/> exists in the collection otherwise returns false.
        /// </summary>
        /// <param name="value">The property to find</param>
        /// <returns>A boolean value indicating the presence of the property.</returns>
        public bool Contains(IServerElementProperty value)
        {
            Torrarix.TfsClients.Api.IField tFSField = null;

            for (int i = 0; i < mFields.Count; i++)
            {
                Torrarix.TfsClients.Api.IField mInstance = mFields[i];

                // Without a break the last field with a matching id wins; if none matches, the
                // Contains call below gets null.
                if (mInstance.Id == value.Id)
                {
                    tFSField = mInstance;
                }
            }
            return mFields.Contains(tFSField);
        }

        /// <summary>
        /// Returns true, when the property with the given <paramref name="id"/> exists in the collection otherwise returns false.
        /// </summary>
        /// <param name="id">Id of the property to find</param>
        /// <returns>A boolean value indicating the presence of the property.</returns>
        public bool Contains(int id)
        {
            return mFields.Contains(id);
        }

        /// <summary>
        /// Returns true, when the property with the given <paramref name="fieldName"/> exists in the collection otherwise returns false.
        /// </summary>
        /// <param name="fieldName">Name of the property to find</param>
        /// <returns>A boolean value indicating the presence of the property.</returns>
        public bool Contains(string fieldName)
        {
            return mFields.Contains(fieldName);
        }

        /// <summary>
        /// Returns the property with the given <paramref name="id"/> if present otherwise returns null.
        /// </summary>
        /// <param name="id">Id of the property.</param>
        /// <returns>The requested property.</returns>
        public IServerElementProperty GetById(int id)
        {
            // The result is always a wrapper, even when the server finds no field, so null checks
            // on it never succeed.
            return new ServerElementProperty(mFields.GetById(id));
        }

        /// <summary>
        /// Returns the postion of the given <paramref name="value"/>  if present otherwise returns -1.
        /// </summary>
        /// <param name="value">The property to find.</param>
        /// <returns>The requested property</returns>
        public int IndexOf(IServerElementProperty value)
        {
            Torrarix.TfsClients.Api.IField tFSField = null;

            for (int i = 0; i < mFields.Count; i++)
            {
                Torrarix.TfsClients.Api.IField mInstance = mFields[i];

                // Same scan as in Contains; with no match, IndexOf is called with null.
                if (mInstance.Id == value.Id)
                {
                    tFSField = mInstance;
                }
            }
            return mFields.IndexOf(tFSField);
        }

        /// <summary>
        /// Same as GetById, except that null is returned when no field has the id.
        /// </summary>
        /// <param name="id">Id of the property.</param>
        /// <returns>The requested property</returns>
        public IServerElementProperty TryGetById(int id)
        {
            // When TryGetById finds nothing, the result is null.
            Torrarix.TfsClients.Api.IField field = mFields.TryGetById(id);
            return field == null ? null : new ServerElementProperty(field);
        }

        /// <summary>
        /// Returns a property at <paramref name="index"/> position.
        /// </summary>
        /// <param name="index">Position at which property should be extracted </param>
        /// <returns>The requested property.</returns>
        public IServerElementProperty this[int index]
        {
            get
            {
                return new ServerElementProperty(mFields[index]);
            }
        }

        /// <summary>
        /// Number of properties (associated with a work item).
        /// </summary>
        public int Count
        {
            get
            {
                // Returns -1 when reading the server count fails, so callers must not treat it as
                // a valid size.
                int Count = -1;
                try
                {
                    Count =  mFields.Count;
                }
                catch (Exception ex)
                {
                    PersistenceUtility.Log(LogLevel.Error,ex);
                }
                return Count;
            }
        }
        #region IEnumerable<IServerElementProperty> Members

        public IEnumerator<IServerElementProperty> GetEnumerator()
        {
            // Enumerates every field of the collection, wrapping each one.
            for (int i = 0; i < mFields.Count; i++)
            {
                yield return new ServerElementProperty(mFields[i]);
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);

            GC.Collect();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the references are dropped; the wrapped field collection is not disposed
                // here.
                mFields = null;
                mInternalList = null;
            }
        }

        #endregion
    }
}
