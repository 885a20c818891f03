/*
 * Keeps items in first-in, first-out order for a derived class, with Add and Dequeue sharing one
 * lock so calls from several threads do not corrupt the list. Items join at the tail of a linked
 * list and leave from its head. Alongside the queue the class exposes counters for the last
 * minute, hour, day and 30 days, a refresh time and three pause timestamps; here the base only
 * sets their starting values.
 */
using System;
using System.Collections.Generic;

namespace Utils
{
    public abstract class EntityQueueBase<T>
    {
        private bool _isStatAvailable;

        private Dictionary<T, DateTime> _itemsPrev;
        private LinkedList<T> _itemsCurr;
        private object syncRoot = new object();

        public DateTime LastPause;
        public DateTime LastPauseStart;
        public DateTime LastPauseEnd;

        public virtual bool IsStatAvailable
        {
            get { return this._isStatAvailable; }
            set { this._isStatAvailable = value; }
        }

        public abstract string StatTitle
        {
            get;
        }


        protected DateTime _statRefreshDt;
        public DateTime StatRefreshDt
        {
            get { return this._statRefreshDt; }
        }

        /// <summary>
        /// Starts at -1, so a count that was never assigned can be told apart from a real zero.
        /// </summary>
        protected int _inLastMinuteCount = -1;
        public int InLastMinuteCount
        {
            get { return this._inLastMinuteCount; }
        }

        protected int _inLastHourCount = -1;
        public int InLastHourCount
        {
            get { return this._inLastHourCount; }
        }

        protected int _inLastDayCount = -1;
        public int InLastDayCount
        {
            get { return this._inLastDayCount; }
        }

        protected int _inLast30DayCount = -1;
        public int InLast30DayCount
        {
            get { return this._inLast30DayCount; }
        }

        public int CurrentCount
        {
            get { return this._itemsCurr.Count; }
        }

        public EntityQueueBase()
        {
            this._itemsPrev = new Dictionary<T, DateTime>();
            this._itemsCurr = new LinkedList<T>();

            // All three pause timestamps start at construction time.
            this.LastPause = DateTime.Now;
            this.LastPauseStart = DateTime.Now;
            this.LastPauseEnd = DateTime.Now;
        }

        public virtual void Add(T item)
        {
            lock (syncRoot)
            {
                this._itemsCurr.AddLast(item);
            }
        }

        public virtual T Dequeue()
        {
            // Stays default(T) (null for reference types) when the queue is empty, so callers
            // cannot tell an empty queue from a queued default value.
            T result = default(T);

            lock (syncRoot)
            {
                if (this._itemsCurr.Count > 0)
                {
                    result = this._itemsCurr.First.Value;
                    this._itemsCurr.RemoveFirst();
                }
            }

            return result;
        }
    }
}
