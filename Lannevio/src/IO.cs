/*
 * Fixed upper bounds for I/O channels, relays and digital inputs.
 */
namespace Lannevio
{
    public class IO
    {
        public const int MaxIO = 8;
        public const int MaxRelay = 16;
        public const int MaxDI = 8;
    }
}
