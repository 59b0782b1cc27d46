using System;
using System.Collections.Generic;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// A List that raises events when items are added, removed or the list is cleared. List's
    /// methods are not virtual, so the events fire only for calls made through an MList
    /// reference; calls through a plain List reference change the list silently.
    /// </summary>
    public class MList<T> : List<T>
    {
        public delegate void ListItemIndexCallback(T item, int nIndex);
        public delegate void ListItemCallback(T item);
        public delegate void ListClearedCallback();

        public event ListItemIndexCallback OnItemAdded;
        public event ListItemCallback OnItemRemoved;
        public event ListClearedCallback OnListCleared;

        public MList()
        {
        }

        public new void Add(T item)
        {
            base.Add(item);
            if (OnItemAdded != null)
            {
                OnItemAdded(item, Count - 1);
            }
        }

        public new void Insert(int nIndex, T item)
        {
            base.Insert(nIndex, item);
            if (OnItemAdded != null)
            {
                OnItemAdded(item, nIndex);
            }
        }

        public new bool Remove(T item)
        {
            bool bRemoved = base.Remove(item);
            if (bRemoved && OnItemRemoved != null)
            {
                OnItemRemoved(item);
            }
            return bRemoved;
        }

        public new void RemoveAt(int nIndex)
        {
            T item = this[nIndex];
            base.RemoveAt(nIndex);
            if (OnItemRemoved != null)
            {
                OnItemRemoved(item);
            }
        }

        public new void Clear()
        {
            base.Clear();
            if (OnListCleared != null)
            {
                OnListCleared();
            }
        }
    }
}
