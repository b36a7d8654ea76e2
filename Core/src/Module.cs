/*
 * One controller module: its id and the Exec callback that Modules runs.
 * A product option (a purchased extension) stays off until IsProductEnabled is set; nothing here
 * sets it. A new Module registers itself with Modules, one per Id.
 */
using System;

namespace Core
{
    public class Module
    {
        public enum Id
        {
            AnaIn,
            DigIn,
            ExSensor,
            Relay,
            ApiClient,
            CentralManager,
            Cooling,
            DHWPriority,
            Differential,
            RelayC1Ext,
            RhDewPt,
            VRF
        }

        public enum StatusDef
        {
            Uninitialized,
            Running
        }

        public delegate bool DefaultDef();
        public delegate byte[] DataIODef(byte[] buf, Utils.DatIODirDef dir);
        public delegate StatusDef ExecDef(DateTime dt);

        public readonly Id id;
        public readonly ExecDef Exec;

        public StatusDef status = StatusDef.Uninitialized;
        public bool IsProductEnabled = false;

        /// <summary>
        /// Default and DataIO are called by the controller's program directly; the product flag,
        /// the two flags after it and the name are not read in this library.
        /// </summary>
        public Module(Id _id, DefaultDef _default, DataIODef _dataIO, ExecDef _exec, bool _isProduct, bool _flag2, bool _flag3, string _name = "")
        {
            id = _id;
            Exec = _exec;
            Modules.Register(this);
        }
    }
}
