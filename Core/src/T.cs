/*
 * Temperature tables of a module, indexed [module or sensor, channel]: T is the reading that
 * control compares with set-points, ChT10DegTw the stored per-channel value.
 */
namespace Core
{
    public class T
    {
        public struct ChDef
        {
            public int[,] T;
            public int[,] ChT10DegTw;
        }

        public class TDef
        {
            public ChDef Ch;

            public TDef(int modules, int channels)
            {
                Ch.T = new int[modules, channels];
                Ch.ChT10DegTw = new int[modules, channels];
            }
        }
    }
}
