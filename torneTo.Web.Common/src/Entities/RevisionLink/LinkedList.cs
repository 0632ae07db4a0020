/*
 * A cursor over an internal List<T> rather than a chain of nodes. The list keeps the items in
 * order, and one index marks the item that Current, Next and Previous read and that MoveNext,
 * MovePrevious and Reset shift. The index starts at -1 for an empty list and becomes 0 on the
 * first add.
 */
using System.Collections.Generic;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    class LinkedList<T>
    {
        private List<T> _internalList;
        private int _currentIndex;
        /// <summary>
        /// True after construction and after a successful move, false after a MoveNext or
        /// MovePrevious that could not move; IsListEnd exposes it.
        /// </summary>
        private bool _isListEnd;

        public LinkedList()
        {
            _internalList = new List<T>();
            _currentIndex = -1;
            _isListEnd = true;
        }

        public LinkedList(List<T> items)
            : this()
        {
            _internalList.AddRange(items);
            _currentIndex = 0;
            _isListEnd = true;
        }

        public void Add(T item)
        {
            _internalList.Add(item);
            if (_currentIndex == -1)
                _currentIndex = 0;
        }

        public void AddRange(List<T> items)
        {
            _internalList.AddRange(items);
            if (_currentIndex == -1)
                _currentIndex = 0;
        }

        public void Remove(T item)
        {
            // Removing the current item moves the cursor to the one before it: with [A, B, C] and
            // the cursor on B, Remove(B) leaves [A, C] with the cursor on A.
            if (_currentIndex == _internalList.IndexOf(item))
                --_currentIndex;
            _internalList.Remove(item);
        }

        public void RemoveAt(int index)
        {
            if (_currentIndex == index)
                --_currentIndex;
            _internalList.RemoveAt(index);
        }

        public T Current
        {
            get { return _internalList[_currentIndex]; }
        }

        /// <summary>
        /// Advances and returns the new current item; on the last item the cursor stays put and
        /// default(T) is returned.
        /// </summary>
        public T MoveNext()
        {
            if (_currentIndex < _internalList.Count - 1)
            {
                _isListEnd = true;
                return _internalList[++_currentIndex];
            }
            _isListEnd = false;
            return default(T);
        }

        /// <summary>
        /// Builds a new list of the items after the cursor, in order, without moving it; the list
        /// is empty when the cursor is on the last item.
        /// </summary>
        public List<T> GetAllNextTypes()
        {
            var types = new List<T>();
            for (var i = _currentIndex + 1; i < _internalList.Count; i++)
                types.Add(_internalList[i]);
            return types;
        }

        /// <summary>
        /// Needs at least two items and a cursor past the first; otherwise the cursor stays put and
        /// default(T) is returned.
        /// </summary>
        public T MovePrevious()
        {
            if (_internalList.Count > 1 && _currentIndex > 0)
            {
                _isListEnd = true;
                return _internalList[--_currentIndex];
            }
            _isListEnd = false;
            return default(T);
        }

        public T Next
        {
            get
            {
                if (_currentIndex < _internalList.Count - 1)
                    return _internalList[_currentIndex + 1];
                return default(T);
            }
        }

        public T Previous
        {
            get
            {
                if (_internalList.Count > 1 && _currentIndex > 0)
                    return _internalList[_currentIndex - 1];
                return default(T);
            }
        }

        public void Reset()
        {
            _currentIndex = -1;
            if (_internalList.Count > 0)
                _currentIndex = 0;
        }

        public bool IsListEnd
        {
            get { return _isListEnd; }
        }
    }
}
