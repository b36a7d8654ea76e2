/*
 * Holds central control settings: an enable flag, a controller name and a cluster name. DataIO
 * stores them in that fixed order, starting from a 100-byte write buffer trimmed to the bytes used
 * plus one.
 */
using Utils;
namespace Core
{
    public class CentralManager
    {
        public static Module module;


        public CentralManager()
        {
            module = new Module(Module.Id.CentralManager, Default, DataIO, null, true, false, false,"Central Manager (CC200-M-CTRL-MGR)");
            Default();
        }

        public struct DatDef
        {
            public bool CentralControlEnable;
            public string CentralControlName;
            public string ClusterName;
        }

        public static DatDef Dat;

        /// <summary>
        /// Only the two names are reset to "undefined". Dat is not replaced, so
        /// CentralControlEnable keeps its current value.
        /// </summary>
        public static bool Default()
        {
            Dat.CentralControlName = "undefined";
            Dat.ClusterName = "undefined";
            return (true);
        }


        /// <summary>
        /// The order here is the stored layout. Adding a field means appending it on both read and
        /// write.
        /// </summary>
        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            if (dir == DatIODirDef.Write)
                buf = new byte[100];

            int x = 0;
            File.BufIO(ref buf, ref x, dir, ref Dat.CentralControlEnable);
            File.BufIO(ref buf, ref x, dir, ref Dat.CentralControlName);
            File.BufIO(ref buf, ref x, dir, ref Dat.ClusterName);

            byte[] newBuf = new byte[x + 1];
            System.Array.Copy(buf, newBuf, newBuf.Length);
            return (newBuf);
        }

        public static bool IsDataWriteEnabled()
        {
            return (module.IsProductEnabled);
        }
    }
}
