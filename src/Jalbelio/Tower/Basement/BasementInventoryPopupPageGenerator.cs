/*
 * Popup page for the generator. It attaches a generator visual built from the current part count,
 * then writes the parts line and details. The reward info paragraph is shown only before the
 * checkpoint is passed.
 */
namespace Jalbelio.Tower.Basement {
    public class BasementInventoryPopupPageGenerator : BasementInventoryPopupPage {

        private const string partsTextKey = "BASEMENT_PARTS";

        private const string generatorDetails2Key = "INVENTORY_GENERATOR_2";

        public override void UpdateUI() {
            GetStorage();

            // The visual is attached under this page's own GameObject. MakeGenerator receives the
            // part count along with two false flags.
            BasementPrefabHelper.AttachGeneratorPrefab("basement_generator_maker", delegate (BasementInventoryGeneratorMaker gm) {
                gm.MakeGenerator(basementstorage.generatorParts,false,false);
            }, gameObject);

            // A parts line such as "3/5 " followed by the localized parts word, from
            // generatorParts and maxGeneratorParts.
            string partsText = basementstorage.generatorParts.ToString() + "/" + basementstorage.maxGeneratorParts.ToString() + " " + Language.Get(partsTextKey);
            string details1 = BasementLocalizations.GetGeneratorRewardInfo();
            string details2 = Language.Get(generatorDetails2Key);

            // Three paragraphs before the checkpoint is passed, two after it, with details1
            // dropped.
            if (!basementstorage.passedCheckpoint) {
                text.text = partsText + paragraphSeparator + details1 + paragraphSeparator + details2;
            } else {
                text.text = partsText + paragraphSeparator + details2;
            }            
        }

        public override BasementPlayerStorage.InventoryItem GetItemType() {
            return BasementPlayerStorage.InventoryItem.Generator;
        }
    }
}
