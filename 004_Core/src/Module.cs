/*
 * One controller module: its id, name, and the Default, DataIO and Exec callbacks it hands in.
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
        public readonly string name;
        public readonly DefaultDef Default;
        public readonly DataIODef DataIO;
        public readonly ExecDef Exec;
        /// <summary>
        /// True for a purchasable option. The two flags after it are kept as the modules give
        /// them; nothing in this library reads them.
        /// </summary>
        public readonly bool IsProduct;
        public readonly bool Flag2, Flag3;

        public StatusDef status = StatusDef.Uninitialized;
        public bool IsProductEnabled = false;

        public Module(Id _id, DefaultDef _default, DataIODef _dataIO, ExecDef _exec, bool _isProduct, bool _flag2, bool _flag3, string _name = "")
        {
            id = _id;
            Default = _default;
            DataIO = _dataIO;
            Exec = _exec;
            IsProduct = _isProduct;
            Flag2 = _flag2;
            Flag3 = _flag3;
            name = _name;
            Modules.Register(this);
        }
    }
}
