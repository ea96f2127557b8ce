using System;
using System.Collections;
using System.Collections.Generic;

namespace Syrofen.Water.Darwin.Scheduler.Engine
{
    /// <summary>
    /// List wrapper whose internal list is created on first use. Every member checks for null
    /// first, so the wrapper behaves as an empty list before anything is added.
    /// </summary>
    public class GenericList<T> : IEnumerable<T> where T : class
    {
        private List<T> m_listInternal;

        public T this[int index]
        {
            get
            {
                if(m_listInternal == null) { m_listInternal = new List<T>(); }
                return m_listInternal[index];
            }
            set 
            {
                if (m_listInternal == null) { m_listInternal = new List<T>(); }
                m_listInternal[index] = value;
            }
        } //Item

        public int Count 
        {
            get
            {
                if (m_listInternal == null) { m_listInternal = new List<T>(); }
                return m_listInternal.Count;
            }
        } //Count

        protected List<T> ListInternal
        {
            get
            {
                if (m_listInternal == null) { m_listInternal = new List<T>(); }
                return m_listInternal;
            } 
        } //ListInternal

        public GenericList()
        {
        } // GenericList

        public virtual void Add(T item)
        {
            if (m_listInternal == null) { m_listInternal = new List<T>(); }
            m_listInternal.Add(item);
        } //Add

        /// <summary>
        /// Removes the item at the zero-based index
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove</param>
        public void RemoveAt(int index)
        {
            if (m_listInternal == null) { m_listInternal = new List<T>(); }
            // Only indexes from 0 to Count-1 are accepted; anything else throws
            // IndexOutOfRangeException instead of the ArgumentOutOfRangeException that List<T>
            // would throw.
            if (m_listInternal.Count > index && index >= 0)
            {
                m_listInternal.RemoveAt(index);
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        } //RemoveAt

        public void Clear()
        {
            if (m_listInternal == null) { m_listInternal = new List<T>(); }
            m_listInternal.Clear();
        } //Clear

        /// <summary>
        /// Counts items whose runtime type equals the given type exactly; instances of subclasses
        /// of that type are not counted. Every item must be non-null, or GetType throws.
        /// </summary>
        public int CountForType(Type type)
        {
            int count = 0;
            if (m_listInternal == null) { m_listInternal = new List<T>(); }
            for (int i = 0; i < m_listInternal.Count; ++i)
            {
                T item = m_listInternal[i];
                if (item.GetType() == type)
                {
                    ++count;
                }
            } // for loop

            return count;
        } //CountForType

        /// <returns>An IEnumerator that can be used to iterate through the collection</returns>
        virtual public IEnumerator<T> GetEnumerator()
        {
            if (m_listInternal == null) {m_listInternal = new List<T>();}
            return m_listInternal.GetEnumerator();
        } //GetEnumerator

        /// <returns>An IEnumerator that can be used to iterate through the collection</returns>
        virtual public System.Collections.IEnumerator GetEnumerator2()
        {
            return GetEnumerator();
        } //GetEnumerator2

        /////<returns>An IEnumerator that can be used to iterate through the collection</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator2();
        } //System.Collections.IEnum
    }
} // namespace
