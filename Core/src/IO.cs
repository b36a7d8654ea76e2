/*
 * Holds the shared I/O module limits, used to size the module, input and manifold arrays
 * elsewhere. It also has a check for whether a module has any relay assigned, and label lists for
 * UI pickers.
 */
using System.Collections.Generic;

namespace Core
{
    public static class IO
    {

        public enum ModuleTypeDef:byte
        {
            cc771_R16 = 0,
            cc773_R10i8
        };

        public enum ModuleTypeDefRange:byte
        {
            Rlys_1_10=0,
            Rlys_11_16,
        };


        public const int MaxDigInput_cc771 = 5;

        public static int IOModuleIdx;
        /// <summary>
        /// Scans a 16 by 16 relay grid for module IOIdx. It returns true at the first relay whose
        /// type is not Undef, and false if none is used.
        /// </summary>
        public static bool IsInUse(int IOIdx)
        {
            for (int j = 0; j < Relay.MaxRelay; j++)
            {
                for (int k = 0; k < Relay.MaxRelay; k++)
                {
                    if(Relay.cfg.RelayType[IOIdx,j,k] != Relay.RelayTypeDef.Undef)
                        return (true);
                }
            }
            return (false);
        }
        public static List<string> ListIO()
        {
            List<string> items = new List<string>();
            for (int i = 0; i < MaxModule; i++)
            {
                items.Add("I/O #" + (i + 1));
            }
            return (items);
        }

        /// <summary>
        /// Gives one label per I/O module, "P #1" to "P #8", not one per probe input.
        /// </summary>
        public static List<string> ListProbes()
        {
            List<string> items = new List<string>();
            for (int i = 0; i < MaxModule; i++)
            {
                items.Add("P #" + (i + 1));
            }
            return (items);
        }

        public static int MaxModule = 8;
        public static int MaxManifold = 8;
        public static int MaxManifoldZones = 16;
        public static int MaxManifoldLoops = 20;
        public static int MaxProbeInput = 8;
        /// <summary>
        /// Sized once, when the type is initialised, from MaxModule's value at that time. Changing
        /// MaxModule later does not resize it.
        /// </summary>
        public static bool[] CommOK = new bool[MaxModule];
    }
}
