/*
 * The controller's register map. Each per-zone value is a block of MaxZones registers read from
 * its base address; Name is followed by one register per zone, each answering that zone's whole
 * label; DIData by 4 registers and DOData by one per I/O module. Reg lists the poll steps.
 */
namespace System.IO.Modbus
{
    public static class RegMapping
    {
        public enum Addr
        {
            MaxZones = 0x0001,
            EnableMask = 0x0002,
            ZnEnMask = 0x0003,
            ForceSetPvMaskLower = 0x0004,
            ForceSetPvMaskUpper = 0x0005,
            ZoneDemandMask = 0x0006,
            T = 0x0100,
            SensorSP = 0x0120,
            Mode = 0x0140,
            Tmr = 0x0160,
            tState = 0x0180,
            TPoBits = 0x01A0,
            LongName = 0x01C0,
            Type = 0x01E0,
            SrcType = 0x0200,
            Name = 0x0300,
            DIData = 0x0400,
            DOData = 0x0410
        }

        public enum Reg
        {
            tState,
            T,
            SpPView,
            Mode,
            SrcType,
            IsSensorLockoutLower,
            IsSensorLockoutUpper,
            DIData,
            Ht,
            MaxZones,
            Type
        }
    }
}
