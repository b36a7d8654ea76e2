/*
 * Streams the relay configuration in a fixed order: module types, virtual flags, labels, timers,
 * every control slot's type, flag and indices, then the two Enable flags. Run-time state is not
 * stored.
 */
using System;

namespace Core
{
	public partial class Relay
	{
		public static byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
		{
			// Write fills a fresh 20000-byte scratch buffer, so the whole configuration must fit
			// in it. On read, the caller's buffer is walked from offset 0.
			if(dir == Utils.DatIODirDef.Write) buf = new byte[20000];
			// Read and write walk the same sequence, so the order of these calls is the stored
			// format. Adding, removing or moving a field shifts every later offset, and earlier
			// buffers then read into the wrong fields. In both directions the values end up in the
			// static cfg; on write each value is stored and then read back unchanged.
			int x = 0;

			for(int Mod = 0; Mod < IO.MaxModule; Mod++)
			{
				// Enum fields go through the byte overload, one byte each, and are cast back from
				// whatever byte was read.
				cfg.IOModuleType[Mod] = (IO.ModuleTypeDef)Utils.File.BufIO(ref buf, ref x, dir, (byte)cfg.IOModuleType[Mod]);
				Utils.File.BufIO(ref buf, ref x, dir, ref cfg.Virtual[Mod]);
				for(int Rly = 0; Rly < MaxRelay; Rly++)
				{
					Utils.File.BufIO(ref buf, ref x, dir, ref cfg.Label[Mod,Rly]);
					Utils.File.BufIO(ref buf, ref x, dir, ref cfg.Tmr[Mod,Rly].TmrOn);
					Utils.File.BufIO(ref buf, ref x, dir, ref cfg.Tmr[Mod,Rly].TmrOff);
					Utils.File.BufIO(ref buf, ref x, dir, ref cfg.Tmr[Mod,Rly].Cycle);
					Utils.File.BufIO(ref buf, ref x, dir, ref cfg.Tmr[Mod,Rly].CycleDuration);
					Utils.File.BufIO(ref buf, ref x, dir, ref cfg.Tmr[Mod,Rly].CycleInterval);
					Utils.File.BufIO(ref buf, ref x, dir, ref cfg.Tmr[Mod,Rly].FlushEnable);
					Utils.File.BufIO(ref buf, ref x, dir, ref cfg.Tmr[Mod,Rly].FlushStartHr);
					Utils.File.BufIO(ref buf, ref x, dir, ref cfg.Tmr[Mod,Rly].FlushStartMin);
					Utils.File.BufIO(ref buf, ref x, dir, ref cfg.Tmr[Mod,Rly].FlushDuration);
					for(int Ctrl = 0; Ctrl < MaxRelay; Ctrl++)
					{
						cfg.RelayType[Mod,Rly,Ctrl] = (RelayTypeDef)Utils.File.BufIO(ref buf, ref x, dir, (byte)cfg.RelayType[Mod,Rly,Ctrl]);
						cfg.RelayFlag[Mod,Rly,Ctrl] = Utils.File.BufIO(ref buf, ref x, dir, cfg.RelayFlag[Mod,Rly,Ctrl]);
						cfg.RelayIdx[Mod,Rly,Ctrl] = Utils.File.BufIO(ref buf, ref x, dir, cfg.RelayIdx[Mod,Rly,Ctrl]);
						cfg.RelayIdxP[Mod,Rly,Ctrl] = Utils.File.BufIO(ref buf, ref x, dir, cfg.RelayIdxP[Mod,Rly,Ctrl]);
					}
				}
			}
			// These two flags come after every module's block, so their offset depends on
			// IO.MaxModule and MaxRelay.
			Utils.File.BufIO(ref buf, ref x, dir, ref cfg.EnableBasicInstallExtList);
			Utils.File.BufIO(ref buf, ref x, dir, ref cfg.EnableAdvInstallIncBasicInstall);

			byte[] newBuf = new byte[x + 1];
			Array.Copy(buf, newBuf, newBuf.Length);
			return newBuf;
		}
	}
}
