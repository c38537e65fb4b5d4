/*
 * A copyable cursor into an array, used like a C pointer: it pairs an array with a position, and
 * arithmetic returns a new cursor on the same array. Reads and writes go straight to the shared
 * array, so cursors over one array see each other's writes.
 */
namespace PeltaFen.OnlineConsultant
{
    /// <summary>
    /// Указатель на начало массива
    /// </summary>
    struct ArrayPointer<T>
    {
        private T[] array;
        /// <summary>
        /// Kept as long so that LongAddress can reach positions beyond int range; Address casts it
        /// down.
        /// </summary>
        private long address;

        public ArrayPointer(T[] array)
        {
            this.array = array;
            address = 0;
        }

        /// <summary>
        /// абсолютный адрес в массиве
        /// </summary>
        public int Address { get { return (int)address; } set { address = value; } }
        /// <summary>
        /// абсолютный адрес в массиве
        /// </summary>
        public long LongAddress { get { return address; } set { address = value; } }
        /// <summary>
        /// Indexes the array directly, so a position before 0 or past the end throws
        /// IndexOutOfRangeException.
        /// </summary>
        public T Value { get { return array[address]; } set { array[address] = value; } }
        public int ArrayLength { get { return array.Length; } }
        public long ArrayLongLength { get { return array.LongLength; } }
        /// <summary>
        /// указатель на массив
        /// </summary>
        public T[] SourceArray { get { return array; } }

        public override bool Equals(object obj)
        {
            // Equal only when both cursors refer to the same array instance at the same position;
            // equal contents in different arrays do not count.
            return obj is ArrayPointer<T> && this == (ArrayPointer<T>)obj;
        }
        public override int GetHashCode()
        {
            // Uses the position alone, so cursors on different arrays at the same position share a
            // hash code, and Equals then tells them apart.
            return (int)address;
        }

        public T this[int index]
        {
            // Relative access: for a cursor at 3, p[2] reads element 5 and p[-1] reads element 2.
            get { return array[address + index]; }
            set { array[address + index] = value; }
        }

        public static ArrayPointer<T> operator +(ArrayPointer<T> ap, int offset)
        {
            ArrayPointer<T> ap1 = new ArrayPointer<T>(ap.array);
            ap1.address = ap.address + offset;

            return ap1;
        }

        public static ArrayPointer<T> operator +(ArrayPointer<T> ap, long offset)
        {
            ArrayPointer<T> ap1 = new ArrayPointer<T>(ap.array);
            ap1.address = ap.address + offset;

            return ap1;
        }

        public static ArrayPointer<T> operator +(int offset, ArrayPointer<T> ap)
        {
            ArrayPointer<T> ap1 = new ArrayPointer<T>(ap.array);
            ap1.address = ap.address + offset;

            return ap1;
        }

        public static ArrayPointer<T> operator +(long offset, ArrayPointer<T> ap)
        {
            ArrayPointer<T> ap1 = new ArrayPointer<T>(ap.array);
            ap1.address = ap.address + offset;

            return ap1;
        }

        /// <summary>
        /// Returns a new cursor one step on rather than changing the operand; C# assigns the result
        /// back, so p++ moves p itself.
        /// </summary>
        public static ArrayPointer<T> operator ++(ArrayPointer<T> ap)
        {
            ArrayPointer<T> ap1 = new ArrayPointer<T>(ap.array);
            ap1.address = ap.address + 1;
            return ap1;
        }

        public static ArrayPointer<T> operator --(ArrayPointer<T> ap)
        {
            ArrayPointer<T> ap1 = new ArrayPointer<T>(ap.array);
            ap1.address = ap.address - 1;
            return ap1;
        }

        public static bool operator ==(ArrayPointer<T> ap1, ArrayPointer<T> ap2)
        {   
            return (ap1.array == ap2.array && ap1.address == ap2.address);      
        }

        public static bool operator !=(ArrayPointer<T> ap1, ArrayPointer<T> ap2)
        {
            return !(ap1.array == ap2.array && ap1.address == ap2.address);      
        }
    }
}
