/*
 * Fills the sibling Text with the last commit, game id, upper-cased config type, full version and
 * module bundle slug, separated by dashes.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionNumberDetector : MonoBehaviour
{
	void Start () {
		string txt = ConfigManager.ConfigVersion.GetLastCommit()
		             + " - " + GameUtils.GetGameID()
		             + " - " + ConfigManager.ConfigUrls.configBaseUrls.configType.ToString().ToUpper()
		             + " -  " + ConfigManager.ConfigVersion.GetFullVersion()
					 + " - MHModuleBundle:"+MHModuleBundle.GetBuildBundle().BundleSlug;
		GetComponent<Text>().text = txt;
	}
}
