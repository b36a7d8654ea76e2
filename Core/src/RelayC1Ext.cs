/*
 * Keeps one enable flag in static data and registers it as a module whose default and data
 * callbacks reset it and pass it through BufIO; writing is allowed whenever that module's product
 * is enabled.
 */
using System;

namespace Core
{
	public class RelayC1Ext
	{
		public static Module module;
		public static DatDef Dat;
		
		public struct DatDef
		{
			public bool Enable;
		}
		
		public RelayC1Ext()
		{
			module = new Module(Module.Id.RelayC1Ext, Default, DataIO, null, true, true, false, "Relay Config Ext (CC200-SM-RCE)");
			Default();
		}
		
		public static bool Default()
		{
			Dat = new DatDef();
			return true;
		}
		
		public static byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
		{
			int idx;
			byte[] res;

			if(dir == Utils.DatIODirDef.Write)buf = new byte[100]; 

			idx = 0;

			Utils.File.BufIO(ref buf, ref idx, dir, ref Dat.Enable);

			// The result length is the index that BufIO leaves behind, plus one byte.
			res = new byte[idx + 1];
			Array.Copy(buf, res, res.Length);
			return res;
		}

		public static bool IsDataWriteEnabled()
		{
			return(module.IsProductEnabled);
		}
	}
}
