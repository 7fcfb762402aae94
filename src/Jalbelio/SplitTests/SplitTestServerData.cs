using System;
using System.Collections.Generic;
using Jalbelio.Base;
using SimpleJSON;
using UnityEngine;

namespace Jalbelio.SplitTests
{
	//This script should be very stateless. Does not self initialize. Does not do an api call
	public class SplitTestServerData : BelriLin
	{
		//List of all references AB Test can have
		public List<string> allReferences { get; protected set; }
		//Raw string from server. Mostly on debug or crash info.
		public JSONNode rawServerResponse  { get; protected set; }
		//Time, when we received the data.
		protected int secondsTimeWhenFecthed;
		//List of all tests.Helper variable
		protected Dictionary<string, SplitTest> allTests; 
		//List of all resource names. Fast load and debug
		protected Dictionary<string, SplitTestResource> resourcesValues = new Dictionary<string, SplitTestResource>(20); 

		/// <summary>
		/// Throws UnityException when the reply has no "data" array or has more than 100 tests, so
		/// callers must handle a failed parse.
		/// </summary>
		public SplitTestServerData(JSONNode serverResponse)
		{
			rawServerResponse = serverResponse;
			// Seconds since app start, truncated, so age is measured in real time whole seconds
			// and keeps counting while the game is paused.
			secondsTimeWhenFecthed = (int)Time.realtimeSinceStartup;
			GetPayloadsFromJson(serverResponse);
		}

		//Checks if map has some resource. We need a few places to see if we have data, so keep this.
		public bool HasResource(string resourceName)
		{
			// Also true for defaults added by GetValueFor, because those are stored in the same
			// map.
			return resourcesValues.ContainsKey(resourceName) && resourcesValues[resourceName].AsString != null;
		}

		public bool HasTest(string slug)
		{
			// Throws if parsing failed before allTests was built.
			return allTests.ContainsKey(slug);
		}

		/// <summary>
		/// Returns the first test whose version is not -1, or the last test if all are -1, or an
		/// empty SplitTest when there are none. Dictionary order decides which test is "first".
		/// </summary>
		public SplitTest GetFirstOpenedSplitTest()
		{
			SplitTest returnSlug = new SplitTest();
            if (allTests == null)
            {
                return returnSlug;
            }

			foreach (var key in allTests.Keys)
			{
				returnSlug = allTests[key];
				if (returnSlug.version != -1)
				{
					break;
				}
			}

			return returnSlug;
		}

        public int? GetVersionFor(string slug)
		{
			if (allTests.ContainsKey(slug))
			{
				return allTests[slug].version;
			}
			else
			{
				return null;
			}
		}

        public bool IsAcceptedVersion(string slug)
		{
			var version = GetVersionFor(slug);
			// A value of 0 counts as not accepted.
			return version.HasValue && version < 0; // negative numbers indicate accepted ABTest versions
		}

		public int GetDataAgeSeconds()
		{
			return (int)Time.realtimeSinceStartup - secondsTimeWhenFecthed;
		}

		//Just return something. No need for a boolen flag
		public SplitTestResource GetValueFor(string resourceName, string defaultValue)
		{
			if (resourceName == null)
			{
				Debug.LogError("Called GetValueFor with null string. Bad developer detected");
				return null;
			}

			try
			{
				if (!resourcesValues.ContainsKey(resourceName))
				{
					// The default is cached on first request, so later calls return it even if
					// they pass a different default.
					resourcesValues[resourceName] = new SplitTestResource(resourceName, defaultValue, true);
				}

				return resourcesValues[resourceName];
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return null;
			}
		}

		//We need this for some checks. Add little overhead
		public List<string> GetAllResourceNames()
		{
			return new List<string>(resourcesValues.Keys);
		}	
		
		//Extracts info from JSON .Calls basic checks. A lot of logic for the SplitTestServerData class
		protected void GetPayloadsFromJson(JSONNode serverResponse)
		{
			allReferences = new List<string>();
			JSONArray data = serverResponse["data"].AsArray;

			//What if there is no tests received. Quit instantly. No recovery possible
			if (data == null)
			{
				throw new UnityException("LDB JSON for request is malformed." + serverResponse.ToString());
			}

			//Initialize test storages. All other initialization is sequential, so speed is not a concern here
			allTests = new Dictionary<string, SplitTest>(data.Count);

			List<string> requiredFields = new List<string>
			{
				"slug",
				"ver",
				"refs",
				"res"
			};

		//More then 100 we might be crashing a client. Contact the LDB team if this crashes 

			if (data.Count > 100)
			{
				throw new UnityException("User is in more then 100 active tests, client will crash?");
			}


			foreach (var abTest in data)
			{
				//Is the JSON that we received has all required fields?
				bool hasAllFields = true;
				foreach (var field in requiredFields)
				{
					if (abTest[field] == null)
					{
						Debug.LogError("LDB Cannot find field " + field + " in " + abTest.ToString());
						hasAllFields = false;
					}
				}

				if (!hasAllFields)
				{
					continue;
				}

				//put all in temp object. This becomes the data
				var tempSlug = new SplitTest();
				tempSlug.slug = abTest["slug"].Value;
				tempSlug.version = abTest["ver"].AsInt;

				JSONArray references = abTest["refs"].AsArray;
				tempSlug.references = new string[references.Count];
				// The index is a byte, so more than 255 references would wrap and loop forever.
				for (byte i = 0; i < references.Count; i++)
				{
					tempSlug.references.SetValue(references[i].Value, i);
					if (!allReferences.Contains(references[i].Value))
					{
						allReferences.Add(references[i].Value);
					}
				}

				JSONArray resources = abTest["res"].AsArray;
				// Capacity comes from the reference count; it only sizes the list.
				tempSlug.resources = new List<SplitTestResource>(references.Count);
				for (int i = 0; i < resources.Count; i++)
				{
					var tempResource = new SplitTestResource(resources[i]["n"].Value, resources[i]["v"].Value, false);
					// A resource name found in two tests is dropped from the lookup map entirely.
					// A third occurrence would add it back, since the name is no longer present.
					// The first test still keeps its copy in its own resources list.
					if (resourcesValues.ContainsKey(tempResource.Name))
					{
						Debug.LogException(new UnityException("SplitTest - Resource " + tempResource.Name + " is in more then 1 test at a time!! Ignoring it."));
						resourcesValues.Remove(tempResource.Name);
						continue;
					}

					resourcesValues[tempResource.Name] = tempResource;

					tempSlug.resources.Add(tempResource);

				}

				//Set current test and preflight clean up
				allTests[tempSlug.slug] = tempSlug;

				this.Log("SplitData", "Received abtest " + tempSlug.slug.ToString() + " v " + tempSlug.version.ToString());
			}
		}

	}

}
