using System.Collections;
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Navigation;
using UnityEngine;

namespace Jalbelio.TelvoZo
{
    /// <summary>
    /// Loads the game's assets by feature, resource and skin slug from the Resources folders:
    /// "feature/skin/resource" first when a skin is given, then "feature/resource". Loaded assets
    /// are cached. The scene instance collects the registered nodes, so the splash can preload
    /// what they list in GetResourcePaths.
    /// </summary>
    public class ResourceLoader : MonoBehaviour
    {
        private static Dictionary<FeatureSkinElementSlugs, Object> cache = new Dictionary<FeatureSkinElementSlugs, Object>();

        private List<Node> nodes = new List<Node>();

        // Subscribed at Awake, before a flow publishes its nodes, so the sticky buffer's length
        // does not matter.
        private void Awake()
        {
            EventBus.Instance.AddListener<StickyChannel.RegisterNode>(this, ev =>
            {
                if (ev.node != null && !nodes.Contains(ev.node))
                {
                    nodes.Add(ev.node);
                }
            });
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<ResourceLoader>(this));
        }

        public static GameObject LoadPrefab(string featureSlug, string resourceSlug, string skinSlug = null)
        {
            return GetSkinAsset<GameObject>(new FeatureSkinElementSlugs(featureSlug, resourceSlug, skinSlug));
        }

        public static GameObject LoadPrefab(FeatureSkinElementSlugs slugs)
        {
            return GetSkinAsset<GameObject>(slugs);
        }

        public static T Load<T>(FeatureSkinElementSlugs slugs) where T : Object
        {
            return GetSkinAsset<T>(slugs);
        }

        public static T GetSkinAsset<T>(FeatureSkinElementSlugs slugs) where T : Object
        {
            return GetSkinAsset(slugs, typeof(T)) as T;
        }

        public static Object GetSkinAsset(FeatureSkinElementSlugs slugs)
        {
            return GetSkinAsset(slugs, typeof(Object));
        }

        private static Object GetSkinAsset(FeatureSkinElementSlugs slugs, System.Type type)
        {
            if (slugs.directReference != null)
            {
                return slugs.directReference;
            }

            Object asset;
            if (cache.TryGetValue(slugs, out asset) && asset != null && type.IsInstanceOfType(asset))
            {
                return asset;
            }

            asset = null;
            if (slugs.skinSlug != null)
            {
                asset = Resources.Load(slugs.featureSlug + "/" + slugs.skinSlug + "/" + slugs.resourceSlug, type);
            }
            if (asset == null)
            {
                asset = Resources.Load(slugs.featureSlug + "/" + slugs.resourceSlug, type);
            }

            if (asset == null)
            {
                Debug.LogError("ResourceLoader: missing resource " + slugs);
                return null;
            }

            cache[slugs] = asset;
            return asset;
        }

        /// <summary>
        /// The feature's inventory asset (its skins and their resources) from the build folder.
        /// </summary>
        public static FeatureInventory GetFeatureInBuild(FeatureSkinElementSlugs slugs)
        {
            return Resources.Load<FeatureInventory>(FeatureInventory.buildFolderResources + "/" + slugs.featureSlug);
        }

        public bool IsCached(FeatureSkinElementSlugs slugs)
        {
            return cache.ContainsKey(slugs);
        }

        public void LoadSync(FeatureSkinElementSlugs slugs)
        {
            GetSkinAsset(slugs);
        }

        public IEnumerator LoadAsync(FeatureSkinElementSlugs slugs)
        {
            yield return null;
            LoadSync(slugs);
        }

        /// <summary>
        /// Every resource the registered nodes list, each path once.
        /// </summary>
        public NodeResources GetNodePaths()
        {
            List<ResourceOptions> all = new List<ResourceOptions>();
            foreach (Node node in nodes)
            {
                NodeResources nodeResources = null;
                try
                {
                    nodeResources = node.GetResourcePaths();
                }
                catch (System.Exception e)
                {
                    // A node whose parts are missing lists nothing, as the Manager skips it.
                    Debug.LogError("ResourceLoader: no resources of " + node.GetType().Name + ": " + e.Message);
                }

                if (nodeResources == null)
                {
                    continue;
                }

                foreach (ResourceOptions options in nodeResources.GetResources())
                {
                    if (!all.Contains(options))
                    {
                        all.Add(options);
                    }
                }
            }

            return new NodeResources(all);
        }
    }
}
