/*
 * Navigation node that opens the basement reward modal. It is valid when a bool argument says so,
 * or otherwise when generatorParts equals maxGeneratorParts.
 */
using Jalbelio.Navigation;
using Jalbelio.Events;
using Jalbelio.Tower.Basement;

namespace Jalbelio.Tower.Basement
{
    public class BasementRewardNode : Node
    {
        public override bool IsValid(object args)
        {
            // A bool argument overrides the parts check, so false makes the node invalid.
            if (args != null && args is bool)
                return (bool)args;
            
            return BasementPlayerStorage.Instance.generatorParts == BasementPlayerStorage.Instance.maxGeneratorParts;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("RewardModal"), screen);
        }


        public override void Deattach(MHScreen screen, object args)
        {
            
        }

		public override string GetFeatureSlug()
		{
			return "BasementInventory";
		}
    }
}
