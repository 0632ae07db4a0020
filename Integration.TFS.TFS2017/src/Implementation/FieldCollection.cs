/*
 * Adapts a list of fields to IFieldCollection, backed either by the TFS client FieldCollection or
 * by a list of VirtualProperty objects. The null state of fCollection decides which backing is
 * used, and each accessor branches on it. Every index or name lookup creates a new Field wrapper,
 * so wrappers are not shared between calls and each holds its own value snapshot. Lookups by name
 * lock the backing collection and turn any exception into a logged null result. The id, IndexOf
 * and Field-based Contains members use only the client collection.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Integration.TFS.TFS2017.Implementation
{
    internal class FieldCollection : IFieldCollection
    {
        private Microsoft.TeamFoundation.WorkItemTracking.Client.FieldCollection fCollection;
        /// <summary>
        /// Virtual backing list, used only when fCollection is null; it doubles as the lock object
        /// for name searches.
        /// </summary>
        private List<VirtualProperty> fiCollection;

        internal FieldCollection(Microsoft.TeamFoundation.WorkItemTracking.Client.FieldCollection fCol)
        {
            fCollection = fCol;
        }

        internal FieldCollection(List<VirtualProperty> fCol)
        {
            fiCollection = fCol;
        }

        public int Count
        {
            get
            {
                // The -1 start value is always replaced by one of the two branches below.
                int @field = -1;

                if (fCollection == null)
                    @field = fiCollection.Count;
                else
                    @field = fCollection.Count;

                return @field;
            }
        }

        public IField this[int index]
        {
            get
            {
                IField @field;
                if (fCollection == null)
                {
                    // Copies the virtual list on every access before indexing, so an out-of-range
                    // index throws ArgumentOutOfRangeException from the copy.
                    List<VirtualProperty> flist = fiCollection.ToList();
                    @field = new Field(flist[index]);
                }
                else
                {
                    @field = new Field(fCollection[index]);
                }

                return @field;
            }
        }

        public IField this[string name]
        {
            get
            {
                // Stays null when no field matches or when the lookup throws, so callers must
                // check for null.
                IField field = null;
                try
                {
                    if (fCollection == null)
                    {
                        lock (fiCollection)
                        {
                            // Display name is tried before reference name; for a name "Title" the
                            // first pass finds a property whose Name is "Title", and only if none
                            // exists does the second pass look for a ReferenceName equal to
                            // "Title".
                            VirtualProperty tf = fiCollection.Find(x => x.Name == name);
                            if (tf == null)
                                tf = fiCollection.Find(x => x.ReferenceName == name);

                            if (tf != null)
                                field = new Field(tf);
                        }
                    }
                    else
                    {
                        // The client indexer may throw for an unknown name; that exception is
                        // caught below and logged, and null is returned.
                        lock (fCollection)
                            field = new Field(fCollection[name]);
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
               

                return field;
            }
        }

        public bool Contains(IField value)
        {
            // Requires an instance of this assembly's Field type; any other IField implementation
            // fails the cast with InvalidCastException.
            Microsoft.TeamFoundation.WorkItemTracking.Client.Field field = ((Field)value).LocalField;
            return fCollection.Contains(field);
        }

        public bool Contains(int id)
        {
            return fCollection.Contains(id);
        }

        public bool Contains(string fieldName)
        {
            bool fieldExist = false;
            // Client backing takes priority; with neither backing set the method returns false.
            if (fCollection != null)
                fieldExist = fCollection.Contains(fieldName);
            else if (fiCollection != null)
            {
                lock (fiCollection)
                {
                    // A match on either the display name or the reference name counts, mirroring
                    // the two-pass search of the string indexer.
                    fieldExist = fiCollection.Any(vp => (vp.Name == fieldName || vp.ReferenceName == fieldName));
                }
            }
            return fieldExist;
        }

        public IField GetById(int id)
        {
            // Always wraps what the client returns, with no null check before wrapping.
            IField field = new Field(fCollection.GetById(id));
            return field;
        }

        public int IndexOf(IField value)
        {
            Microsoft.TeamFoundation.WorkItemTracking.Client.Field field = ((Field)value).LocalField;
            return fCollection.IndexOf(field);
        }

        public IField TryGetById(int id)
        {
            // A missing id yields null, not a Field wrapper around null.
            Microsoft.TeamFoundation.WorkItemTracking.Client.Field found = fCollection.TryGetById(id);
            IField field = found == null ? null : new Field(found);
            return field;
        }
    }
}
