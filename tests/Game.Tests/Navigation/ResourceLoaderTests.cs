/*
 * Checks the resource loader in two stages. The first stage is prefab lookup by feature, element
 * and optional skin, run against a temporary folder placed first among the resource roots. The
 * second stage is the preload path list the loader builds from nodes published on the event bus.
 * The engine and the event bus are reset first because both keep static state from earlier tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.TelvoZo;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Navigation
{
    public class ResourceLoaderTests
    {
        /// <summary>
        /// A minimal node. Only GetResourcePaths has behaviour: it maps each entry of resources to
        /// a pooled ResourceOptions through GetResourceSlug. The other overrides return fixed
        /// values, so the node always counts as valid.
        /// </summary>
        public class PreloadNode : Node
        {
            public string[] resources;

            public override bool IsValid(object args) { return true; }
            public override void Attach(MHScreen screen, object args) { }
            public override void Deattach(MHScreen screen, object args) { }
            public override string GetFeatureSlug() { return "Feature"; }

            public override NodeResources GetResourcePaths()
            {
                var options = new List<ResourceOptions>();
                // When resources is left null, as for the "Broken" node, this foreach throws a
                // NullReferenceException; the test expects such a node to add nothing to the
                // loader's list.
                foreach (string resource in resources)
                {
                    options.Add(new ResourceOptions(GetResourceSlug(resource), ResourceType.Pooled));
                }
                return new NodeResources(options);
            }
        }

        /// <summary>
        /// Creates the parent folders of path under root, then writes path + ".prefab" with a JSON
        /// name equal to path. A loaded prefab's name therefore shows which file was picked; for
        /// example, "Feature/Night/Modal" becomes root/Feature/Night/Modal.prefab named
        /// "Feature/Night/Modal".
        /// </summary>
        private static void WritePrefab(string root, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, path)));
            File.WriteAllText(Path.Combine(root, path + ".prefab"), "{\"name\":\"" + path + "\"}");
        }

        [Fact]
        public void A_skin_is_looked_up_before_the_plain_resource_and_the_splash_gets_each_node_path_once_failing_nodes_aside()
        {
            Engine.Reset();
            EventBus.Instance.ClearAllEventListeners();
            // A GUID in "N" format gives every run its own folder, so files from other runs are
            // never found.
            string root = Path.Combine(Path.GetTempPath(), "nav-resources-" + Guid.NewGuid().ToString("N"));
            WritePrefab(root, "Feature/Modal");
            WritePrefab(root, "Feature/Night/Modal");
            ResourceFolders.Use(null);
            // Inserting at index 0 puts the temporary folder ahead of any root already listed.
            ResourceFolders.Roots.Insert(0, root);

            // "Night" has its own file and wins. "Day" has none and falls back to the plain
            // prefab, as does the overload that takes no skin.
            Assert.Equal("Feature/Night/Modal", ResourceLoader.LoadPrefab("Feature", "Modal", "Night").name);
            Assert.Equal("Feature/Modal", ResourceLoader.LoadPrefab("Feature", "Modal", "Day").name);
            Assert.Equal("Feature/Modal", ResourceLoader.LoadPrefab(new FeatureSkinElementSlugs("Feature", "Modal")).name);

            var loader = new GameObject("ResourceLoader").AddComponent<ResourceLoader>();
            // "Icon" is listed by both nodes but expected once, and the null "Meta" node adds
            // nothing, so only the first occurrence of each slug is kept, in registration order.
            EventBus.Instance.Publish(new StickyChannel.RegisterNode("One", new PreloadNode { resources = new[] { "Modal", "Icon" } }));
            EventBus.Instance.Publish(new StickyChannel.RegisterNode("Two", new PreloadNode { resources = new[] { "Icon" } }));
            EventBus.Instance.Publish(new StickyChannel.RegisterNode("Meta", null));
            // A node whose parts are missing (its list fails) adds nothing.
            EventBus.Instance.Publish(new StickyChannel.RegisterNode("Broken", new PreloadNode()));

            // Reduces each gathered option to its resource slug so the list can be compared with
            // plain strings.
            var paths = loader.GetNodePaths().GetResources().ConvertAll(o => o.path.resourceSlug);
            Assert.Equal(new[] { "Modal", "Icon" }, paths);
        }
    }
}
