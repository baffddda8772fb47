using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldara.LVDR.SocketInterface
{
    /// <summary>
    /// used for passing data from the background thread to the main thread
    /// instead of using multiple fields with the same "busy" bool, this class uses queues
    /// this simplifies the data passed between the threads, making resuse and readability much easier
    /// do not expose funtionality except through the main thread/background thread
    /// </summary>
    class dataHolder
    {
        /// <summary>
        /// Each type has its own FIFO queue, so values come out in the order they went in only
        /// within that type; order across types is not kept.
        /// </summary>
        Queue<Int32> _int;
        Queue<bool> _bool;
        Queue<string> _string;
        Queue<long> _long;

        /// <summary>
        /// All four queues start empty, so areArgsEmpty is true until something is added.
        /// </summary>
        public dataHolder()
        {
            _int = new Queue<Int32>();
            _bool = new Queue<bool>();
            _string = new Queue<string>();
            _long = new Queue<long>();
        }

        /// <summary>
        /// check if the queue of type bool is empty
        /// </summary>
        public bool isBoolListEmpty()
        {
            return this._bool.Count == 0;
        }
        /// <summary>
        /// check if the queue of type int is empty
        /// </summary>
        public bool isIntListEmpty()
        {
            return this._int.Count == 0;
        }
        /// <summary>
        /// check if the queue of type string is empty
        /// </summary>
        public bool isStringListEmpty()
        {
            return this._string.Count == 0;
        }
        /// <summary>
        /// check if the queue of type long is empty
        /// </summary>
        public bool isLongListEmpty()
        {
            return this._long.Count == 0;
        }
        /// <summary>
        /// check if all queues are empty (all args have been dequeued)
        /// </summary>
        public bool areArgsEmpty()
        {
            // True only when every queue is empty; a single leftover value of any type makes this
            // false.
            return isBoolListEmpty() && isIntListEmpty() && isStringListEmpty() && isLongListEmpty();
        }
        /// <summary>
        /// clear all queues
        /// </summary>
        public void clearAll()
        {
            // Empties every queue at once, dropping any values not yet read, e.g. leftovers from
            // an earlier exchange.
            _int.Clear();
            _bool.Clear();
            _string.Clear();
            _long.Clear();
        }

        /// <summary>
        /// add int to int queue
        /// </summary>
        public void addInt(int val)
        {
            _int.Enqueue(val);
        }
        /// <summary>
        /// remove and return next int in queue
        /// </summary>
        public int getInt()
        {
             // Dequeue throws InvalidOperationException on an empty queue, so check isIntListEmpty
             // first when a value may be absent.
             return _int.Dequeue();
        }
        /// <summary>
        /// add bool to bool queue
        /// </summary>
        public void addBool(bool val)
        {
            _bool.Enqueue(val);
        }
        /// <summary>
        /// remove and return next bool in queue
        /// </summary>
        public bool getBool()
        {
            // Throws InvalidOperationException when the bool queue is empty; check isBoolListEmpty
            // first.
            return _bool.Dequeue();
        }
        /// <summary>
        /// add string to string queue
        /// </summary>
        public void addString(string val)
        {
            // Null is stored as it is and comes back as null from getString.
            _string.Enqueue(val);
        }
        /// <summary>
        /// remove and return next string in queue
        /// </summary>
        public string getString()
        {
            // Throws InvalidOperationException when the string queue is empty; a null that was
            // queued is returned, not thrown.
            return _string.Dequeue();
        }
        /// <summary>
        /// add long to long queue
        /// </summary>
        public void addLong(long val)
        {
            _long.Enqueue(val);
        }
        /// <summary>
        /// remove and return next long in queue
        /// </summary>
        public long getLong()
        {
            // Throws InvalidOperationException when the long queue is empty; check isLongListEmpty
            // first.
            return _long.Dequeue();
        }
    }
}
