using System.Collections.Generic;

namespace Jalbelio.SplitTests
{
	//One test the user is in, as the server sends it: slug, version and the resources it overrides
	public class SplitTest
	{
		public string slug;
		//-1 means no version; negative numbers mean accepted versions
		public int version = -1;
		public string[] references = new string[0];
		public List<SplitTestResource> resources = new List<SplitTestResource>();
	}
}
