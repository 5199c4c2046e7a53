using System;

namespace LANNOTRA
{
    public class Utility
    {
        /// <summary>
        ///  Returns a mask with bit i set where bits[i] is not 0, for i below count
        /// </summary>
        public static uint BitToLong(byte[] bits, int count)
        {
            uint mask = 0;
            for (int i = 0; i < count; i++)
                if (bits[i] != 0)
                    mask |= 1u << i;
            return mask;
        }
    }
}

namespace Utility
{
    /// <summary>
    /// Hands messages of the library to the host program, which handles Raised
    /// </summary>
    public class EventCenter
    {
        public static event Action<string, string> Raised;

        public static void Raise(string message, string title)
        {
            Action<string, string> handler = Raised;
            if (handler != null)
                handler(message, title);
        }
    }
}
