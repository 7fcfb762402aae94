/*
 * Defines the events of the module system on the event bus: a request that the module manager
 * answers with itself, and notices for the start, progress and end of module loading.
 */
using Jalbelio.Events;

namespace Jalbelio.Framework.Modules
{
    public class MHModuleChannel : GameEvent
    {
        public class GetModuleManager : MHModuleChannel
        {
            protected IMHModuleManager moduleManager;
            
            public IMHModuleManager ModuleManager
            {
                get => moduleManager;
                set
                {
                    // Only one answer is allowed; a second listener setting the manager throws
                    // instead of overwriting the first.
                    if (moduleManager != null)
                    {
                        throw new UnityEngine.UnityException("GetModuleManager two providers answered the same event");
                    }

                    moduleManager = value;
                }
            }
        }

        public class ModulesLoadStarted : MHModuleChannel
        {

        }
        
        public class ModulesLoadFinished : MHModuleChannel
        {

        }
        
        public class ModulesLoadProgressUpdate : MHModuleChannel
        {
            public int porgressPercent;
            public ModulesLoadProgressUpdate(int porgressPercent)
            {
                this.porgressPercent = porgressPercent;
            }
            
        }
    }
}
