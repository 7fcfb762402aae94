/*
 * Holds the settings for loading one resource: its path, a type, a pool warm-up count and a flag
 * for waiting a frame at the end. Two options count as equal whenever their paths match, so the
 * other fields play no part in equality or hashing.
 */
namespace Jalbelio.TelvoZo
{
    public class ResourceOptions
    {
        public FeatureSkinElementSlugs path;
        public ResourceType type;
        /// <summary>
        /// These field defaults also apply when the parameterless constructor is used.
        /// </summary>
        public int poolWarmupCount = 1;
        public bool waitOneFrameAtEnd = true;

        public ResourceOptions()
        {
        }

        public ResourceOptions(FeatureSkinElementSlugs path, ResourceType type = ResourceType.Required, int poolWarmupCount = 1, bool waitOneFrameAtEnd = true)
        {
            this.path = path;
            this.type = type;
            this.poolWarmupCount = poolWarmupCount;
            this.waitOneFrameAtEnd = waitOneFrameAtEnd;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ResourceOptions tmp = obj as ResourceOptions;
            if (tmp == null)
            {
                return false;
            }

            return this.path == tmp.path;
        }

        public bool Equals(ResourceOptions p)
        {
            if (p == null)
            {
                return false;
            }

            return this.path == p.path;
        }

        public static bool operator ==(ResourceOptions a, ResourceOptions b)
        {
            // Two null references are reference-equal, so comparing null with null returns true
            // here.
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            // The casts to object keep these null checks from calling this operator again and
            // recursing.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.path == b.path;
        }

        public static bool operator !=(ResourceOptions a, ResourceOptions b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // Hashing the path alone matches Equals, so a hash set or dictionary keeps one entry
            // per path.
            return this.path.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("[ResourceOptions: path={0}, type={1}, count={2}]", this.path, this.type, this.poolWarmupCount);
        }
    }
}
