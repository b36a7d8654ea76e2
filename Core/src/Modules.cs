/*
 * The registry of modules, one per Id. The controller's program calls Run once a second: every
 * registered module's Exec runs with that time, and at :00 and :30 of each hour the 30-minute
 * heartbeat is raised.
 */
using System;

namespace Core
{
    public static class Modules
    {
        public delegate void Heartbeat30Min();
        public static event Heartbeat30Min EvHeartbeat30Min;

        public static Module[] List = new Module[Utils.Enumeration.Length<Module.Id>()];

        public static void Register(Module module)
        {
            List[(int)module.id] = module;
        }

        public static void Run(DateTime dt)
        {
            foreach (Module module in List)
            {
                if (module != null && module.Exec != null)
                {
                    module.status = Module.StatusDef.Running;
                    module.Exec(dt);
                }
            }
            if (dt.Second == 0 && (dt.Minute == 0 || dt.Minute == 30))
            {
                EvHeartbeat30Min?.Invoke();
            }
        }
    }
}
